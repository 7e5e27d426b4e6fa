namespace EvriLix.Core.Helpers
{
    /// <summary>
    /// The current status of the app, that can influence the result of the check of a running process.
    /// </summary>
    public enum TrayAppStatus
    {
        Running,
        NotPresent,
        /// <summary>
        /// The two version values mean a tray process was found but its version did not match.
        /// </summary>
        TrayVersionTooOld,
        TrayVersionTooNew,
        /// <summary>
        /// The names MelranexApp reads for the values above.
        /// </summary>
        NotRunning = NotPresent,
        IncorrectVersion = TrayVersionTooOld,
        TooNew = TrayVersionTooNew
    }
}
