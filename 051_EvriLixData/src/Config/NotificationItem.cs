/*
 * Carries the data of one item-share notification; NotificationItemHelper.ItemsMatch compares two
 * of these by item id, email and UpdatedAt.
 */
using System;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Config
{
    public class NotificationItem
    {
        public string Email { get; set; }
        public ItemShareStatusEnum Status { get; set; }
        public Guid ItemId { get; set; }
        public Guid IdentityKeyId { get; set; }
        public DateTime? DeletedAt { get; set; }
        /// <summary>
        /// Nullable, but ItemsMatch reads Value on both items, so it must be set there.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public bool IsUser { get; set; }
        public AclEnum[] Acls { get; set; }
        public string LockerName { get; set; }
        public string SharerEmail { get; set; }
    }
}
