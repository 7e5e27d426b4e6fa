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
        // The update, checksum-fix and conversion toasts of 046.
        AppUpdated,
        Loading,
        LockerConvertedSuccessfully,
        // Another version's name for Error (the NPS and import toasts use it).
        Failure = Error,
    }
}
