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
    }
}
