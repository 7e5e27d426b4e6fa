/*
 * Base class that keeps one locker's file index in a cache manager created by the subclass. It
 * answers queries from that cache and pushes content changes to path subscribers.
 * InitializeForMountedPath sets the mount path, creates the cache, subscribes the root for
 * file-system events, loads the saved index and broadcasts a full reset. UninitializeMountedPath
 * unsubscribes, saves the index and clears that state. The Process methods share one pattern:
 * update the cache, read the total tree size, notify PathSubscriptionManager with the changes and
 * the size, and for content changes request thumbnails. Exceptions inside that work are logged,
 * not rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.FileIndex.Exceptions;
using EvriLix.FileIndex.Internal.Extensions;
using EvriLix.FileIndex.Internal.Helpers;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileIndex.Internal
{
    /// <summary>
    /// Shared index logic for talleto. Until InitializeForMountedPath runs, and again after
    /// UninitializeMountedPath, MountedPath is empty or null and the cache manager is null. Queries
    /// then throw FileIndexOperationException, while the Process methods and Unsubscribe return
    /// quietly.
    /// </summary>
    internal abstract class LockerIndexManager : ILockerIndexManager
    {
        private readonly ILockerFileSystemUpdateManager _lockerFileSystemUpdateManager;
        private readonly ILockerManager _lockerManager;
        private readonly IMelranexLogger _logger;

        protected LockerIndexManager(
            Guid lockerId,
            ILockerFileSystemUpdateManager lockerFileSystemUpdateManager,
            IPathSubscriptionManager pathSubscriptionManager,
            ILockerContentReconciler lockerContentReconciler,
            IFileIndexThumbnailManager fileIndexThumbnailManager,
            ILockerManager lockerManager,
            IMelranexLogger logger)
        {
            LockerId = lockerId;
            _lockerFileSystemUpdateManager = lockerFileSystemUpdateManager;
            LockerContentReconciler = lockerContentReconciler;
            PathSubscriptionManager = pathSubscriptionManager;
            FileIndexThumbnailManager = fileIndexThumbnailManager;
            _lockerManager = lockerManager;
            _logger = logger;
        }

        protected Guid LockerId { get; }
        /// <summary>
        /// Starts empty and is set to null by UninitializeMountedPath. Every check uses
        /// IsNullOrEmpty so both states count as uninitialized.
        /// </summary>
        protected string MountedPath { get; private set; } = string.Empty;
        /// <summary>
        /// Non-null exactly while initialized, checked together with MountedPath.
        /// BroadcastContentResetForPath assumes it is set.
        /// </summary>
        protected ILockerFileCacheManager? LockerFileCacheManager { get; private set; }
        protected IPathSubscriptionManager PathSubscriptionManager { get; }
        protected ILockerContentReconciler LockerContentReconciler { get; }
        protected IFileIndexThumbnailManager FileIndexThumbnailManager { get; }

        protected abstract ILockerFileCacheManager CreateCacheManagerForLocker(string mountedPath);

        public virtual async Task InitializeForMountedPath(string mountedPath)
        {
            Guard.NotNullOrEmpty(mountedPath, nameof(mountedPath));
            MountedPath = mountedPath;
            // Both fields are set before subscribing, so this instance already passes the
            // initialized checks once the file-system update manager holds it.
            LockerFileCacheManager = CreateCacheManagerForLocker(mountedPath);

            _logger.Info($"Initializing index manager for locker `{LockerId}` with a mounted path.");

            _lockerFileSystemUpdateManager.Subscribe(this, mountedPath);
            // The saved index is loaded before the reset broadcast, so subscribers receive the
            // cached contents rather than an empty tree.
            await LockerFileCacheManager.LoadIndexFromCache();
            await BroadcastContentResetForPath(string.Empty); // reset whole locker content
        }

        public virtual async Task UninitializeMountedPath()
        {
            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager is null)
            {
                return;
            }

            // The root stops receiving file-system events before the index is saved. Clearing the
            // fields afterwards makes later Process calls return and queries throw.
            _lockerFileSystemUpdateManager.Unsubscribe(MountedPath);

            _logger.Info($"Uninitializing index manager for locker `{LockerId}`.");

            await LockerFileCacheManager.SaveIndexToFile();

            MountedPath = null;
            LockerFileCacheManager = null;
        }

        public virtual IndexFile[] ListItemsOnPath(string path, int recursionDepth, string filter)
        {
            Guard.NotNull(path, nameof(path));

            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager is null)
            {
                throw new FileIndexOperationException(
                    "Unable to list items: index manager has not been initialized.");
            }

            var items = LockerFileCacheManager.ListItemsOnPathRecursively(path, recursionDepth);

            // A non-empty filter keeps only matching names. For example, filter "rep" keeps
            // Report.pdf, assuming ContainsIgnoringCase matches regardless of case. A null or
            // empty filter returns the listing unchanged.
            return !string.IsNullOrEmpty(filter)
                ? FilterReturnedFiles(items, filter)
                : items;
        }

        public IndexFile FindItemByPath(string path)
        {
            Guard.NotNull(path, nameof(path));

            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager is null)
            {
                throw new FileIndexOperationException("Unable to find item: index manager has not been initialized.");
            }

            return LockerFileCacheManager.FindItemByPath(path);
        }

        public async Task<long> GetTotalSize()
        {
            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager == null)
            {
                throw new FileIndexOperationException(
                    "Unable to get total size of items in locker: index manager has not been initialized.");
            }

            return await LockerFileCacheManager.GetTotalTreeSize();
        }

        public virtual async Task Subscribe(string path)
        {
            Guard.NotNull(path, nameof(path));

            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager is null)
            {
                throw new FileIndexOperationException("Unable to subscribe: index manager has not been initialized.");
            }

            await PathSubscriptionManager.Subscribe(LockerId, path);
        }

        public virtual async Task Unsubscribe(string path)
        {
            Guard.NotNull(path, nameof(path));

            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager is null)
            {
                return;
            }

            await PathSubscriptionManager.Unsubscribe(LockerId, path);
        }

        public virtual async Task ProcessFileSystemContents(RalveRiaFileInfo[] files)
        {
            Guard.NotNull(files, nameof(files));

            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager == null)
            {
                return;
            }

            try
            {
                // The adjusted array, not the input, is used both to populate the cache and to
                // request thumbnails.
                var fixedRalveRiaFiles = files.FixRalveRiaFilePaths(MountedPath);
                var locker = _lockerManager.FindLocker(LockerId);
                await LockerFileCacheManager
                    .PopulateIndexFromLockerContents(fixedRalveRiaFiles, locker?.SyncStatus ?? LockerStatus.Pending);

                var totalSize = await LockerFileCacheManager.GetTotalTreeSize();
                // The reset carries the whole cached tree as it stands after population, not just
                // the incoming files.
                var allLockerContents = LockerFileCacheManager.ListItemsOnPathRecursively(
                    string.Empty, RecursionDepth.Infinite);
                await PathSubscriptionManager.HandleLockerContentsReset(LockerId, allLockerContents, totalSize);

                FileIndexThumbnailManager.RetrieveThumbnails(LockerId, MountedPath, fixedRalveRiaFiles);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error processing file system update for locker `{LockerId}`.", ex);
            }
        }

        public virtual async Task ProcessFileSystemChanges(AggregatedFileChanges aggregatedFileChanges)
        {
            Guard.NotNull(aggregatedFileChanges, nameof(aggregatedFileChanges));

            // An empty change set or an uninitialized manager returns before the locker is looked
            // up. An unknown locker also returns, and this happens outside the try block.
            if (aggregatedFileChanges.IsEmpty() ||
                string.IsNullOrEmpty(MountedPath) ||
                LockerFileCacheManager is null)
            {
                return;
            }

            var locker = _lockerManager.FindLocker(LockerId);
            if (locker is null)
            {
                return;
            }

            try
            {
                // temporary solution to set file status for newly added files at the moment of discovery
                var fileStatus = locker.IsCloudLocker() ? FileStatus.Synced : FileStatus.Pending;
                var changes = LockerContentReconciler.ReconcileAggregatedFileChangesWithCache(
                    LockerFileCacheManager, MountedPath, aggregatedFileChanges, fileStatus);

                // If reconciliation yields nothing, the cache is not written, subscribers are not
                // notified and no thumbnails are requested.
                if (changes.IsEmpty())
                {
                    return;
                }

                await LockerFileCacheManager.ProcessIndexChanges(changes);

                var totalSize = await LockerFileCacheManager.GetTotalTreeSize();
                await PathSubscriptionManager.HandleFilesChange(LockerId,
                    new FileIndexChanges(MountedPath, changes), totalSize);

                // Each call goes through FileIndexThumbnailManager, which lists the whole locker
                // again before reconciling. Deleted files get no request.
                FileIndexThumbnailManager.RetrieveThumbnails(LockerId, MountedPath, changes.AddedFiles);
                FileIndexThumbnailManager.RetrieveThumbnails(LockerId, MountedPath, changes.UpdatedFiles);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error processing file system update for locker `{LockerId}`.", ex);
            }
        }

        /// <summary>
        /// Reached from FileIndexThumbnailManager when the retrieval service returns a batch of
        /// icon changes for this locker.
        /// </summary>
        public virtual async Task ProcessFileIconChanges(FileIconChanges[] fileIconChanges)
        {
            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager == null)
            {
                return;
            }

            try
            {
                var updatedFiles = await LockerFileCacheManager.ProcessFileIconChanges(fileIconChanges);

                var totalSize = await LockerFileCacheManager.GetTotalTreeSize();
                // Icon updates are broadcast as an update-only change and do not request
                // thumbnails again, which avoids another retrieval round.
                await PathSubscriptionManager.HandleFilesChange(LockerId, new FileIndexChanges
                {
                    MountPath = MountedPath,
                    UpdatedFiles = updatedFiles
                }, totalSize);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error processing file icon changes for locker `{LockerId}`.", ex);
            }
        }

        public async Task ProcessFileStatusChanges(RalveRiaFileInfo[] files)
        {
            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager == null)
            {
                return;
            }

            var locker = _lockerManager.FindLocker(LockerId);
            if (locker is null)
            {
                return;
            }

            try
            {
                // The locker's current sync status goes to the cache manager together with the
                // files. The combined result is then sent to subscribers as a status change, not a
                // content change.
                var allChanges = await LockerFileCacheManager.HandleFileStatusChanges(files, locker.SyncStatus);
                await PathSubscriptionManager.HandleFileStatusChange(LockerId, allChanges);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error processing file status changes for locker `{LockerId}`.", ex);
            }
        }

        private async Task BroadcastContentResetForPath(string path)
        {
            // Called only from InitializeForMountedPath after the cache manager has been assigned,
            // which is why there is no null check here.
            var pathItems = LockerFileCacheManager.ListItemsOnPathRecursively(path, RecursionDepth.Infinite);
            var totalSize = await LockerFileCacheManager.GetTotalTreeSize();
            await PathSubscriptionManager.HandleLockerContentsReset(LockerId, pathItems, totalSize);
        }

        private IndexFile[] FilterReturnedFiles(IndexFile[] sourceItems, string filter)
        {
            // Matches against NameWithExtension only, so text that appears only in a folder part
            // of the path does not match.
            return sourceItems.Where(i => i.NameWithExtension.ContainsIgnoringCase(filter)).ToArray();
        }
    }
}
