using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that a locker was shared with one of the user's groups.
    /// </summary>
    public class LockerSharedForGroupEventReceived : MediatorNotification
    {
        public LockerSharedForGroupEventReceived(Guid itemId, DateTime sentAt, string groupTitle, string sharerEmail)
        {
            ItemId = itemId;
            SentAt = sentAt;
            GroupTitle = groupTitle;
            SharerEmail = sharerEmail;
        }

        public Guid ItemId { get; }

        public DateTime SentAt { get; }

        public string GroupTitle { get; }

        public string SharerEmail { get; }
    }
}
