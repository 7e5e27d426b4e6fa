using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that the user was removed from a group.
    /// </summary>
    public class IdentityRemovedFromGroupEventReceived : MediatorNotification
    {
        public IdentityRemovedFromGroupEventReceived(Guid groupId, string groupName, string sharerEmail, DateTime sentAt)
        {
            GroupId = groupId;
            GroupName = groupName;
            SharerEmail = sharerEmail;
            SentAt = sentAt;
        }

        public Guid GroupId { get; }

        public string GroupName { get; }

        public string SharerEmail { get; }

        public DateTime SentAt { get; }
    }
}
