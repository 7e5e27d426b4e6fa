using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that a group's access to a locker was revoked.
    /// </summary>
    public class GroupItemKeyRevokedEventReceived : MediatorNotification
    {
        public GroupItemKeyRevokedEventReceived(Guid itemId, string email, string groupName, DateTime sentAt)
        {
            ItemId = itemId;
            Email = email;
            GroupName = groupName;
            SentAt = sentAt;
        }

        public Guid ItemId { get; }

        public string Email { get; }

        public string GroupName { get; }

        public DateTime SentAt { get; }
    }
}
