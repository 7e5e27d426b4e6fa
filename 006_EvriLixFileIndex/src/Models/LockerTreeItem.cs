/*
 * Abstract base for entries in the locker file tree. It holds the path, size, date, sync status
 * and owning-locker fields that LockerTreeNode folders and LockerTreeLeaf entries share.
 */
using System;
using EvriLix.Data.Enums;

namespace EvriLix.FileIndex.Models
{
    public abstract class LockerTreeItem
    {
        public abstract LockerTreeItemType Type { get; }

        public string Name { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public long SizeInBytes { get; set; }
        public string RelativePath { get; set; }
        public FileStatus Status { get; set; }
        public string SyncError { get; set; }
        public Guid ParentLockerId { get; set; }
        public string ParentLockerName { get; set; }
        public bool IsPlaceholder { get; set; }
    }
}
