/*
 * Receives notifications over gRPC and forwards them to the notification list service. Publishing
 * wraps each incoming item in a SingleNotificationViewModel unless an existing entry already
 * matches it per NotificationItemHelper.ItemsMatch. Removal passes the item id to
 * RemoveNotificationsForLocker.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Data.Config;
using EvriLix.Data.Helpers;
using EvriLix.Services.Notifications.Contracts;

namespace EvriLix.Services.Notifications
{
    public class NotificationsPropagateService : IGrpcService<INotificationPropagateService>, INotificationPropagateService
    {
        private readonly INotificationListService _notificationListService;

        public NotificationsPropagateService(INotificationListService notificationListService)
        {
            _notificationListService = notificationListService;
        }

        public Task PublishNotifications(NotificationItem[] notifications)
        {
            // Snapshot taken once before the loop, so items in the same batch are not checked
            // against each other; two matching ones in one call are both added.
            var notificationViewModels = _notificationListService.Notifications.ToArray();

            foreach (var share in notifications)
            {
                if (notificationViewModels.Any(x => NotificationItemHelper.ItemsMatch(x.Notification, share)))
                    continue;

                _notificationListService.AddNotification(new FileExplorer.ViewModels.SingleNotificationViewModel(share));
            }

            // All work is synchronous; the completed task only meets the async signature.
            return Task.CompletedTask;
        }

        public Task RemoveNotifications(Guid itemId)
        {
            _notificationListService.RemoveNotificationsForLocker(itemId);
            return Task.CompletedTask;
        }
    }
}
