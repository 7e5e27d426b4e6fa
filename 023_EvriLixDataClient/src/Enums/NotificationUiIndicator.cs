namespace EvriLix.Data.Client.Enums
{
    /// <summary>
    /// Marks a notification in the UI; None is the default.
    /// </summary>
    public enum NotificationUiIndicator
    {
        None,
        New,
        Old,
        NoNotifications = None
    }
}
