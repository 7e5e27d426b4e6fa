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
        NoNotifications = None,

        // Another version's names (046's NotificationsListService): unseen notifications are new, seen but unread ones old.
        NotSeen = New,
        NotRead = Old
    }
}
