/*
 * Declares a synchronous send call and an async delete of notifications by item id and type.
 */
using System;
using System.Threading.Tasks;

using EvriLix.Data.Enums;

namespace EvriLix.Core.Contracts.Notifications
{
    public interface INotificationsPublisher
    {
        void SendNotifications();

        Task DeleteNotifications(Guid itemId, NotificationType type);
    }
}
