using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that the user was added to a group.
    /// </summary>
    public class IdentityAddedToGroupEventReceived : MediatorNotification
    {
        public IdentityAddedToGroupEventReceived(Guid groupId, string sharerEmail, string groupName, DateTime sentAt)
        {
            GroupId = groupId;
            SharerEmail = sharerEmail;
            GroupName = groupName;
            SentAt = sentAt;
        }

        public Guid GroupId { get; }

        public string SharerEmail { get; }

        public string GroupName { get; }

        public DateTime SentAt { get; }
    }
}
