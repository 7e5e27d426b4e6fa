namespace EvriLix.Data.Client.Enums
{
    /// <summary>
    /// Severity of a toast notification.
    /// </summary>
    public enum ToastNotificationResult
    {
        Success,
        Error,
        Warning,
        Info,
        MigrationInProgress,
        // Another version's name for Error (the NPS and import toasts use it).
        Failure = Error,
    }
}
