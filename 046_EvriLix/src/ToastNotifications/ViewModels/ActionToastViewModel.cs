/*
 * A toast that carries an action and its button text. Clicking runs the action and then closes the
 * toast, which lets the notification service drop it.
 */
using System;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;

namespace EvriLix.ToastNotifications.ViewModels
{
    public class ActionToastViewModel : ToastNotificationViewModelBase
    {
        public Action AttachedAction { get; private set; }
        public string AttachedActionText { get; private set; }

        public void ToastNotificationActionClicked()
        {
            AttachedAction();
            Close();
        }

        /// <summary>
        /// Builds the toast from an action message with a fixed 10-second timeout, which applies
        /// only if the message enables the close timeout.
        /// </summary>
        public static ActionToastViewModel GetActionToastNotification(ActionToastNotificationMessage message)
            => new ActionToastViewModel()
            {
                NotificationText = message.Text,
                NotificationType = message.Type,
                IsTimeoutEnabled = message.IsCloseTimeoutEnabled,
                AttachedAction = message.Action,
                AttachedActionText = message.ActionText,
                IsSticky = message.IsSticky,
                TimeOutInSeconds = 10
            };
    }
}
