/*
 * Describes a toast: its text, its type, and whether it may close on a timeout. The timeout flag
 * is true unless the caller passes false.
 */
using EvriLix.FileExplorer.Enums;

namespace EvriLix.Shell.Messages
{
    public class NotificationMessage
    {
        public string NotificationText { get; }
        public bool EnableTimeoutClose { get; }

        public ToastNotificationType NotificationType { get; }

        public NotificationMessage(string notificationText, ToastNotificationType notificationType, bool enableTimeoutClose = true)
        {
            NotificationText = notificationText;
            NotificationType = notificationType;

            EnableTimeoutClose = enableTimeoutClose;
        }
    }
}
