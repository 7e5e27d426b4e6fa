/*
 * Immutable message pairing an item Guid with a notification type; the alias picks the Data.Enums
 * NotificationType over any same-named type from FileExplorer.Enums.
 */
using EvriLix.FileExplorer.Enums;
using System;
using ShareNotificationType = EvriLix.Data.Enums.NotificationType;

namespace EvriLix.FileExplorer.Messages
{
    public class RemoveNotificationsMessage
    {
        public Guid ItemId { get; }

        public ShareNotificationType NotificationType { get; }

        public RemoveNotificationsMessage(Guid itemId, ShareNotificationType notificationType)
        {
            ItemId = itemId;
            NotificationType = notificationType;
        }
    }
}
