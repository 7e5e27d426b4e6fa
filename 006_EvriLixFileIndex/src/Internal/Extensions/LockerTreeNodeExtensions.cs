/*
 * Converts folder nodes of the locker tree into cache items, index files and status changes,
 * marking each as Folder and never supplying a real cloud id. It also rolls a folder's status up
 * from its children's statuses through StatusHelper, falling back to the locker's own status when
 * the folder has no children.
 */
using System;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Internal.Helpers;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Internal.Extensions {
    /// <summary>
    ///     Contains extension methods used for <see cref="LockerTreeNode" />.
    /// </summary>
    internal static class LockerTreeNodeExtensions {
        /// <summary>
        /// A node counts as empty only when it holds neither child leaves nor child nodes; this is
        /// the case that sends GetAggregatedNodeStatus to the locker status.
        /// </summary>
        public static bool IsEmpty(this LockerTreeNode node) =>
            node.ChildLeaves.Count == 0 &&
            node.ChildNodes.Count == 0;

        public static LockerCacheItem ConvertToCacheItem(this LockerTreeNode treeNode) =>
            new LockerCacheItem {
                Type = IndexItemType.Folder,
                RelativePath = treeNode.RelativePath,
                ModifiedDate = treeNode.ModifiedDate,
                SizeInBytes = treeNode.SizeInBytes,
                ParentLockerId = treeNode.ParentLockerId,
                ParentLockerName = treeNode.ParentLockerName,
                IsPlaceholder = treeNode.IsPlaceholder,
                Status = treeNode.Status
            };

        /// <summary>
        /// Folders always get Guid.Empty as cloud id.
        /// </summary>
        public static IndexFile ConvertToIndexFile(this LockerTreeNode treeNode) =>
            new IndexFile {
                ItemType = IndexItemType.Folder,
                CloudId = Guid.Empty,
                RelativePath = treeNode.RelativePath,
                DateModified = treeNode.ModifiedDate,
                SizeInBytes = treeNode.SizeInBytes,
                ParentLockerId = treeNode.ParentLockerId,
                ParentLockerName = treeNode.ParentLockerName,
                IsPlaceholder = treeNode.IsPlaceholder,
                Status = treeNode.Status,
                SyncError = treeNode.SyncError
            };

        /// <summary>
        /// Only the statuses already stored on the direct children are read, so deeper descendants
        /// count only through the status each child node currently holds.
        /// </summary>
        public static FileStatus GetAggregatedNodeStatus(this LockerTreeNode treeNode, LockerStatus lockerStatus) {
            // redirect to locker status if empty node
            if (treeNode.IsEmpty()) {
                // For example, an empty folder in a locker whose status is Synced reports Synced,
                // and any locker status other than Error or Synced gives Pending.
                return StatusHelper.MapLockerStatus(lockerStatus);
            }

            // filter ChildNodes (LockerTreeNode[]) into stati array
            var childNodeStati = treeNode.Nodes.SelectToArray(n => n.Status);

            // filter ChildLeaves (LockerTreeLeaf[]) into stati array
            var childLeafStati = treeNode.Leaves.SelectToArray(l => l.Status);

            // concat arrays and check status
            var statuses = ArrayHelper.ConcatArrays(childNodeStati, childLeafStati);
            // Node statuses come first in the array and leaf statuses after them; the order has no
            // effect, because the helper only counts how often each status occurs.
            return StatusHelper.GetAggregatedStatus(statuses);
        }

        public static FileStatusChange ExtractFileStatusChange(this LockerTreeNode treeNode) => new FileStatusChange {
            CloudId = Guid.Empty,
            RelativePath = treeNode.RelativePath,
            ItemType = IndexItemType.Folder,
            Status = treeNode.Status
        };
    }
}
