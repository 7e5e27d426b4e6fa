using System;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// A node of a cloud locker's tree as the sync core lists it, such as a soft-deleted item of the
    /// trash bin, with the locker it was deleted from.
    /// </summary>
    public class RalveRiaTreeMetadataNodeInfo
    {
        public Guid Id { get; set; }
        public string Path { get; set; }
        public byte[] Icon { get; set; }
        public bool IsDeleted { get; set; }
        public long Size { get; set; }
        public CloudItemType ItemType { get; set; }
        public DateTime DeletionDate { get; set; }
        public Guid ParentLockerId { get; set; }
        public string ParentLockerName { get; set; }
    }
}
