/*
 * Factory methods that turn two kinds of notification messages into plain toast view models with a
 * fixed 10-second timeout. IsTimeoutEnabled from the message decides whether that timeout is used.
 */
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;

namespace EvriLix.ToastNotifications.ViewModels
{
    public class BasicToastNotificationViewModel : ToastNotificationViewModelBase
    {
        /// <summary>
        /// Copies the sub header but leaves LockerId empty and WithCloseButton at the base default
        /// of true.
        /// </summary>
        public static BasicToastNotificationViewModel GetBasicToastNotification(BasicToastNotificationMessage message)
            => new BasicToastNotificationViewModel()
            {
                NotificationText = message.Text,
                NotificationSubHeader = message.SubHeader,
                NotificationType = message.Type,
                IsTimeoutEnabled = message.IsCloseTimeoutEnabled,
                TimeOutInSeconds = 10
            };
        
        /// <summary>
        /// Copies LockerId and the close-button setting but no sub header, so NotificationSubHeader
        /// stays null.
        /// </summary>
        public static BasicToastNotificationViewModel GetBasicToastNotification(ToastNotificationWithLockerIdMessage notificationWithLockerIdMessage)
            => new BasicToastNotificationViewModel()
            {
                NotificationText = notificationWithLockerIdMessage.Text,
                NotificationType = notificationWithLockerIdMessage.Type,
                IsTimeoutEnabled = notificationWithLockerIdMessage.IsCloseTimeoutEnabled,
                LockerId = notificationWithLockerIdMessage.LockerId,
                WithCloseButton = notificationWithLockerIdMessage.WithCloseButton,
                TimeOutInSeconds = 10,
            };
    }
}
