/*
 * Holds the trash bin items of all lockers in one in-memory tree, each item tagged with the locker
 * it came from. Items are added per locker from cloud metadata, and a locker can be emptied or
 * given an empty placeholder. Queries turn tree items into IndexFile results. Each mutation sets a
 * volatile flag, and the total size is recalculated lazily.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Internal.Data;
using EvriLix.FileIndex.Internal.Extensions;
using EvriLix.FileIndex.Internal.Helpers;
using EvriLix.FileIndex.Models;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models;
using EvriLix.Core.Extensions;


namespace EvriLix.FileIndex.Internal.Cache
{
    internal class TrashBinCacheManager: ITrashBinCacheManager
    {
        /// <summary>
        /// Created with the manager and never replaced, so unlike the locker cache no method needs
        /// a null check.
        /// </summary>
        private readonly ILockerFileTree _lockerFileTree = new LockerFileTree();

        private long _treeSize;
        private volatile bool _treeSizeUpdateNeeded;

        public IndexFile[] ListAll()
        {
            // Walks the whole tree from the root with no depth limit and leaves out items whose
            // ParentLockerId is empty.
            return _lockerFileTree
                .ListItemsOnPathRecursively(string.Empty, int.MaxValue)
                .Where(x => !x.ParentLockerId.IsEmpty())
                .Select(x => x.ConvertToIndexFile())
                .ToArray();
        }

        public async Task PopulateIndexFromTrashBinContents(Guid lockerId, RalveRiaTreeMetadataNodeInfo[] treeMetadataNodes)
        {
            // TrashBin files are not tagged, so they don't need to be processed by CloudFileStatusHandler
            await _lockerFileTree.AddOrUpdateItems(treeMetadataNodes.Convert(x => x.ConvertRalveRiaTrashBinItemToCacheItem()));
            // TrashBin API doesn't return placeholder if the Locker is empty so we have to remove it
            // on library side and process the rest
            _lockerFileTree.RemovePlaceholdersByParentLockerId(lockerId);
            _treeSizeUpdateNeeded = true;
        }

        public async Task RemoveLockerChildren(Guid lockerId)
        {
            // Leaves are removed before PruneTree runs for the same locker ID.
            await _lockerFileTree.RemoveLeavesByParentLockerId(lockerId);
            await _lockerFileTree.PruneTree(lockerId);
            _treeSizeUpdateNeeded = true;
        }

        public void RemoveItem(Guid cloudId)
        {
            _lockerFileTree.RemoveLeaf(cloudId);
            _treeSizeUpdateNeeded = true;
        }

        public Task AddPlaceholderIfNotPresent(Guid lockerId)
        {
            // The placeholder carries the locker ID both as its parent and as its CloudId, with an
            // empty path and name; the work is synchronous, so a completed task is returned.
            _lockerFileTree.AddOrUpdateItem(new LockerCacheItem
            {
                ParentLockerId = lockerId,
                RelativePath = string.Empty,
                CloudId = lockerId,
                IsPlaceholder = true,
                ParentLockerName = string.Empty,
            });

            _treeSizeUpdateNeeded = true;

            return Task.CompletedTask;
        }

        public IndexFile? FindItemByPath(string path)
        {
            var result = _lockerFileTree.FindItemByPath(path);

            if (result == null)
            {
                return null;
            }

            return result.ConvertToIndexFile();
        }

        public async Task<long> GetTotalTreeSize()
        {
            // Uses the same lazy scheme as the locker cache: the fence comes before the flag read,
            // and the tree is measured again only after a mutation.
            Thread.MemoryBarrier();

            if (!_treeSizeUpdateNeeded)
            {
                return _treeSize;
            }

            _treeSize = await LockerTreeHelper.RecalculateTreeNodeSizes(_lockerFileTree);
            _treeSizeUpdateNeeded = false;

            return _treeSize;
        }
    }
}
