namespace EvriLix.Core
{
    /// <summary>
    /// What the build was made for: a release build runs against the production services, a
    /// debug build does not.
    /// </summary>
    public static class DevDefines
    {
#if DEBUG
        public const bool ProductionEnvironment = false;
#else
        public const bool ProductionEnvironment = true;
#endif
    }
}
