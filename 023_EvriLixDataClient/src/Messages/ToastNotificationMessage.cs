/*
 * Wraps a supplied IToastNotification instance in a message, read-only after construction.
 */
namespace EvriLix.Data.Client.Messages
{
    using Contracts.ToastNotifications;

    public class ToastNotificationMessage
    {
        public IToastNotification ToastNotificationInstance { get; }

        public ToastNotificationMessage(IToastNotification toastNotificationInstance)
        {
            this.ToastNotificationInstance = toastNotificationInstance;
        }
    }
}
