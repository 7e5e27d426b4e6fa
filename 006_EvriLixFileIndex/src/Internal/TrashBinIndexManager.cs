using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.FileIndex.Abstract;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Cloud;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Extensions;

namespace EvriLix.FileIndex.Internal
{
    /// <summary>
    /// Keeps the Trash Bin index current. After every handled cloud notification it resends the
    /// whole bin content, not a delta.
    /// </summary>
    internal class TrashBinIndexManager : ITrashBinIndexManager
        , INotificationHandler<LockerDeleteRequired>
        , INotificationHandler<LockerSyncRequired>
        , INotificationHandler<FileRestoreRequired>
        , INotificationHandler<FilesHardDeleteRequired>
    {
        private readonly ITrashBinCacheManager _cacheManager;
        private readonly IPathSubscriptionManager _pathSubscriptionManager;

        public TrashBinIndexManager(
            ITrashBinCacheManager cacheManager,
            IPathSubscriptionManager pathSubscriptionManager)
        {
            _pathSubscriptionManager = pathSubscriptionManager;
            _cacheManager = cacheManager;
        }

        public virtual async Task Subscribe()
        {
            // The Trash Bin is registered under the empty Guid with an empty path, and the
            // broadcaster recognizes this key to skip path filtering.
            await _pathSubscriptionManager.Subscribe(Guid.Empty, string.Empty);
        }

        public virtual async Task Unsubscribe()
        {
            await _pathSubscriptionManager.Unsubscribe(Guid.Empty, string.Empty);
        }

        /// <summary>
        /// List all entries of the Trash Bin.
        /// </summary>
        /// <param name="filter">A filter in relative path format.</param>
        /// <returns>An array with all the Trash Bin contents.</returns>
        public IndexFile[] ListItems(string filter)
        {
            // The filter argument is ignored, and the full bin content is always returned.
            return _cacheManager.ListAll();
        }

        /// <summary>
        /// Returns the file item for the given path.
        /// </summary>
        /// <param name="path">The relative path of the item to find.</param>
        /// <returns>The item with the given path.</returns>
        public IndexFile FindItemByPath(string path)
        {
            return _cacheManager.FindItemByPath(path);
        }

        public Task<long> GetTotalSize()
        {
            return _cacheManager.GetTotalTreeSize();
        }

        /// <summary>
        /// Populate the Trash Bin tree with the given items.
        /// </summary>
        /// <param name="lockerId">The Locker id whose children to reset.</param>
        /// <param name="treeMetadataNodes">The new entries of the index.</param>
        public async Task ProcessFileSystemContents(Guid lockerId, RalveRiaTreeMetadataNodeInfo[] treeMetadataNodes)
        {
            await _cacheManager.PopulateIndexFromTrashBinContents(lockerId, treeMetadataNodes);
        }

        /// <summary>
        /// Lists the entire Trash Bin tree and broadcasts it to all subscribers.
        /// </summary>
        public async Task BroadcastTrashBinContentsChange()
        {
            var items = _cacheManager.ListAll();
            long totalSize = await _cacheManager.GetTotalTreeSize();

            // The empty Guid routes this reset to the Trash Bin subscribers, who receive the
            // unfiltered list.
            await _pathSubscriptionManager.HandleLockerContentsReset(Guid.Empty, items, totalSize);
        }

        public async Task Handle(LockerDeleteRequired notification, CancellationToken cancellationToken)
        {
            await _cacheManager.RemoveLockerChildren(notification.LockerId);
            // The removal must finish before the listing, so the broadcast does not still contain
            // the deleted Locker's children.
            await BroadcastTrashBinContentsChange();
        }

        public async Task Handle(LockerSyncRequired notification, CancellationToken cancellationToken)
        {
            await _cacheManager.AddPlaceholderIfNotPresent(notification.LockerId);
            await BroadcastTrashBinContentsChange();
        }

        public async Task Handle(FileRestoreRequired notification, CancellationToken cancellationToken)
        {
            //remove the files from the index, because we don't know where to restore them.
            foreach (RestoreFilesRequest restoreFilesRequest in notification.FilesToRestore)
            {
                _cacheManager.RemoveItem(restoreFilesRequest.FileId);
                await _cacheManager.AddPlaceholderIfNotPresent(restoreFilesRequest.ParentId);
            }
            await BroadcastTrashBinContentsChange();
        }

        public async Task Handle(FilesHardDeleteRequired notification, CancellationToken cancellationToken)
        {
            // Only the listed ids are removed, and one broadcast follows the whole batch.
            foreach (HardDeleteFilesRequest deleteFilesRequest in notification.FilesToHardDelete)
            {
                _cacheManager.RemoveItem(deleteFilesRequest.FileId);
            }
            await BroadcastTrashBinContentsChange();
        }
    }
}
