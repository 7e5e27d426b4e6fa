/*
 * Wraps share notification data in a notification view model.
 */
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Config;

namespace EvriLix.Services.Notifications.Contracts;

public interface INotificationViewModelFactory
{
  INotificationViewModel Create(ShareNotificationData notificationItem);
}
