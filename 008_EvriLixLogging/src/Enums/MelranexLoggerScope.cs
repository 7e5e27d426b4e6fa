namespace EvriLix.Logging.Enums
{
    /// <summary>
    /// The area of the app a log line comes from; MelranexLogger writes it as the line's logger name.
    /// </summary>
    public enum MelranexLoggerScope
    {
        Default,
        Empty,
        Noop,
        General,
        Internal,
        Private,
        Local,
        Persistent,
        App,
        Application,
        Appwide,
        Analytics,
        Cloud,
        CurrentActiveFile,
        Data,
        Feature,
        File,
        FileProtect,
        Keys,
        Language,
        Locker,
        LockerMounting,
        LockersReconciler,
        NL,
        Project,
        ServiceError,
        System,
        Tray
    }
}
