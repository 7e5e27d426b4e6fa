/*
 * Receives notification add, replace and remove calls as a gRPC service and forwards each to the
 * notification list service. Every method does its work synchronously and returns a completed
 * task. Adding skips notifications already in the list and builds view models through the factory.
 */
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.Notifications.Contracts;
using EvriLix.SystemBase.Utils;
using Melranex.Communication.Ipc.Annotations;


namespace EvriLix.Services.Notifications {
    public class NotificationsPropagateGrpcService : IGrpcService<INotificationPropagateGrpcService>, INotificationPropagateGrpcService {
        private readonly INotificationViewModelFactory _notificationViewModelFactory;
        private readonly INotificationListService _notificationListService;
        private readonly IMelranexLogger _logger;

        public NotificationsPropagateGrpcService(
            INotificationListService notificationListService,
            INotificationViewModelFactory notificationViewModelFactory,
            IMelranexLogger logger
        ) {
            _notificationListService = notificationListService;
            _notificationViewModelFactory = notificationViewModelFactory;
            _logger = logger;
        }

        public Task PublishNotifications(ShareNotificationData[] notifications) {
            // Duplicates are checked only against this one snapshot, taken before the loop, so
            // equal entries within the same incoming array are each added.
            var notificationsCopy = _notificationListService.Notifications.ToArray();

            foreach (var notification in notifications) {
                // Each item gets its own try block. An ArgumentException from the factory for an
                // unsupported type is logged, and the remaining notifications are still processed.
                try {
                    if (!notificationsCopy.Any(x => x.Notification.Equals(notification))) {
                        _notificationListService.AddNotification(_notificationViewModelFactory.Create(notification));
                    }
                } catch (System.Exception ex) {
                    _logger.Error("Failed to add a notification to the client app. ", ex);
                }
            }

            return Task.CompletedTask;
        }

        public Task UpdateNotifications(System.Collections.Generic.KeyValuePair<ShareNotificationData, ShareNotificationData>[] oldToNewMap) {
            // This call has no try block, so a factory exception for an unsupported new value
            // reaches the caller.
            _notificationListService.UpdateNotifications(oldToNewMap);

            return Task.CompletedTask;
        }

        public Task RemoveNotificationsByType(System.Guid itemId, NotificationType type) {
            // Removes the item's notifications that match the given type; the single-item removals
            // also clear user settings through the list's change handler.
            _notificationListService.RemoveNotificationsForLockerByType(itemId, type);

            return Task.CompletedTask;
        }

        public Task RemoveNotifications(System.Guid itemId) {
            _notificationListService.RemoveNotificationsForLocker(itemId);

            return Task.CompletedTask;
        }
    }
}
