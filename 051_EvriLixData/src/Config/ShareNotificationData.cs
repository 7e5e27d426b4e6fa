/*
 * Notification about an item shared with a receiver. It can be copied, and its equality uses a set
 * of fields that depends on the notification type. Equals and GetHashCode pick the same fields, so
 * hashed collections treat equal notifications as one key.
 */
using EvriLix.Data.Enums;
using System;

namespace EvriLix.Data.Config
{
    public class ShareNotificationData : ICloneable
    {
        public string ShareReceiver { get; set; }
        public Guid ItemId { get; set; }
        public string SharerEmail { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public NotificationType Type { get; set; }
        public ItemShareStatus ItemStatus { get; set; }
        public ShareType ShareType { get; set; }
        public string LockerName { get; set; }
        /// <summary>
        /// Defaults to true. Like SharerEmail, LockerName and IsSeen, it takes no part in equality
        /// or hashing.
        /// </summary>
        public bool IsItemAccessible { get; set; } = true;
        public bool IsSeen { get; set; }
        /// <summary>
        /// Shallow copy. Every property is a value type or a string, so changing the copy's
        /// properties leaves the original unchanged.
        /// </summary>
        public object Clone() => this.MemberwiseClone();
        public override bool Equals(object obj)
        {
            if (!(obj is ShareNotificationData other))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // For invitations UpdatedAt is ignored, so two Invited notifications for the same
            // item, receiver, share type and status are equal even when their times differ.
            // ShareReceiver must be non-null on this instance, since its Equals is called
            // directly.
            if (Type.Equals(NotificationType.Invited))
            {
                return ItemId.Equals(other.ItemId) &&
                       ShareReceiver.Equals(other.ShareReceiver) &&
                       Type.Equals(other.Type) &&
                       ShareType.Equals(other.ShareType) &&
                       ItemStatus.Equals(other.ItemStatus);
            }

            return ItemId.Equals(other.ItemId) &&
                   ShareReceiver.Equals(other.ShareReceiver) &&
                   Type.Equals(other.Type) &&
                   ShareType.Equals(other.ShareType) &&
                   ItemStatus.Equals(other.ItemStatus) &&
                   UpdatedAt.Equals(other.UpdatedAt);
        }

        public override int GetHashCode()
        {
            // Mirrors Equals field for field: UpdatedAt joins the hash only when the type is not
            // Invited.
            if (Type.Equals(NotificationType.Invited))
            {
                return (Type, ShareReceiver, ItemId, ShareType, ItemStatus).GetHashCode();
            }

            return (Type, ShareReceiver, ItemId, ShareType, ItemStatus, UpdatedAt).GetHashCode();
        }
    }
}
