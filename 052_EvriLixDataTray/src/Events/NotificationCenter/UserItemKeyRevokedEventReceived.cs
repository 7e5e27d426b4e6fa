using System;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that the user's access to a locker was revoked.
    /// </summary>
    public class UserItemKeyRevokedEventReceived : MediatorNotification
    {
        public UserItemKeyRevokedEventReceived(Guid itemId, string email, ItemShareStatus status, DateTime sentAt)
        {
            ItemId = itemId;
            Email = email;
            Status = status;
            SentAt = sentAt;
        }

        public Guid ItemId { get; }

        public string Email { get; }

        public ItemShareStatus Status { get; }

        public DateTime SentAt { get; }
    }
}
