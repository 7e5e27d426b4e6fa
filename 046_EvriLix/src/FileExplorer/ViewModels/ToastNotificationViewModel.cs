/*
 * Holds the text, timeout flag and icon for a toast notification, with the icon chosen once from
 * the notification type in the constructor.
 */
using System.Windows.Media;
using EvriLix.FileExplorer.Enums;
using EvriLix.Properties;
using EvriLix.SystemBase.Extensions;
using Resources = EvriLix.Properties.Resources;

namespace EvriLix.FileExplorer.ViewModels
{
    public class ToastNotificationViewModel
    {
        public ImageSource Icon { get; private set; }
        public string NotificationText { get; private set; }
        public bool IsTimeoutEnabled { get; private set; }

        public ToastNotificationViewModel(string notification, ToastNotificationType notificationType, bool isTimeoutEnabled)
        {
            NotificationText = notification;
            IsTimeoutEnabled = isTimeoutEnabled;
            Icon = ResolveNotificationIcon(notificationType);
        }

        /// <summary>
        /// Info and Success share the synced icon; Error uses the round error icon.
        /// </summary>
        private ImageSource ResolveNotificationIcon(ToastNotificationType notificationType)
        {
            switch (notificationType)
            {
                case ToastNotificationType.Info:
                case ToastNotificationType.Success:
                    return EvriLix.SharedResources.Properties.Resources.synced_2x.ToImageSource();
                case ToastNotificationType.Error:
                    return EvriLix.Properties.Resources.RoundError.ToImageSource();
            }

            // Any other value, including an undefined enum value, falls back to the error icon.
            return EvriLix.Properties.Resources.RoundError.ToImageSource();
        }
    }
}
