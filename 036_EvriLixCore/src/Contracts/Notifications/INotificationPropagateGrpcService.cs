/*
 * Declares async calls that publish notifications, update them through old-to-new pairs, and
 * remove them by item id, either all of them or only those of one notification type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EvriLix.Data.Config;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Contracts.Notifications
{
    public interface INotificationPropagateGrpcService
    {
        Task PublishNotifications(ShareNotificationData[] notifications);

        Task UpdateNotifications(KeyValuePair<ShareNotificationData, ShareNotificationData>[] oldToNewMap);

        Task RemoveNotifications(Guid itemId);

        Task RemoveNotificationsByType(Guid itemId, NotificationType type);
    }
}
