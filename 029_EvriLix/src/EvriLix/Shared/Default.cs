namespace EvriLix.Shared;

/// <summary>
/// Build-wide defaults: whether this is a debug build, and the overrides that a debug build may apply.
/// </summary>
public static class Default
{
#if DEBUG
    public static bool IsDebug => true;
#else
    public static bool IsDebug => false;
#endif

    public static ConfigOverrides ConfigOverrides { get; } = new();
}

/// <summary>
/// Overrides of the configuration for debugging; null means no override.
/// </summary>
public class ConfigOverrides
{
    /// <summary>
    /// The native core's environment by name ("Production" to keep the production one).
    /// </summary>
    public string CoreEnvironment { get; set; }
}
