/*
 * Keeps one index manager per known locker and routes file index queries and lifecycle events to
 * it, or to the trash bin index manager when the locker id is empty. MediatR notification handlers
 * fill and prune the map from locker id to manager. Locker updates create managers through the
 * factory and register them with the thumbnail manager, removal drops them, mounting initializes
 * the manager for the mount path and creates it first if needed, and unmounting uninitializes it.
 * Content and status notifications go to the matching manager and are skipped for unknown lockers.
 * Handlers log their exceptions and swallow them, while the public methods other than Unsubscribe
 * throw FileIndexOperationException for unregistered lockers.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Core.FilesIndex;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Factories;
using EvriLix.FileIndex.Exceptions;
using EvriLix.Logging.Interfaces;
using IFileIndexManager = EvriLix.Core.FilesIndex.IFileIndexManager;

namespace EvriLix.FileIndex.Services
{
    public class FileIndexManager : IFileIndexManager,
        INotificationHandler<LockerUpdated>,
        INotificationHandler<LockersUpdated>,
        INotificationHandler<LockerRemoved>,
        INotificationHandler<LockerMounted>,
        INotificationHandler<LockerUnmounting>,
        INotificationHandler<LockerContentsAvailable>,
        INotificationHandler<LockerFileStatusUpdated>,
        INotificationHandler<TrashBinContentsAvailable>
    {
        /// <summary>
        /// Map from locker id to its index manager. AddOrUpdateLocker and TryAddLocker add entries,
        /// and only RemoveLocker takes them out.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ILockerIndexManager> _lockerIndexManagers =
            new ConcurrentDictionary<Guid, ILockerIndexManager>();

        private readonly ILockerIndexManagerFactory _lockerIndexManagerFactory;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMelranexLogger _logger;
        private readonly ITrashBinIndexManager _trashBinIndexManager;
        private readonly IFileIndexThumbnailManager _fileIndexThumbnailManager;

        public FileIndexManager(
            ILockerIndexManagerFactory lockerIndexManagerFactory,
            ITrayLockerManager trayLockerManager,
            ITrashBinIndexManager trashBinIndexManager,
            IMelranexLogger logger,
            IFileIndexThumbnailManager fileIndexThumbnailManager
        )
        {
            _lockerIndexManagerFactory = lockerIndexManagerFactory;
            this._trayLockerManager = trayLockerManager;
            this._logger = logger;
            _fileIndexThumbnailManager = fileIndexThumbnailManager;
            this._trashBinIndexManager = trashBinIndexManager;
        }

        /// <summary>
        /// Guid.Empty stands for the trash bin, so the listing goes to the trash bin manager and
        /// relativePath and recursionDepth are not used. The synchronous listing runs on the thread
        /// pool through Task.Run, so the caller's thread is not held while it works.
        /// </summary>
        public async Task<IndexFile[]> GetLockerContents(Guid lockerId, string relativePath, int recursionDepth, string filter)
        {
            if (lockerId.IsEmpty())
            {
                return await Task.Run(() => _trashBinIndexManager.ListItems(filter));
            }

            if (_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager))
            {
                return await Task.Run(() => lockerIndexManager.ListItemsOnPath(relativePath, recursionDepth, filter));
            }

            throw new FileIndexOperationException($"Index manager for locker with id `{lockerId}` has not been registered.");
        }

        /// <summary>
        /// Same routing as GetLockerContents: an empty id searches the trash bin, a registered
        /// locker searches its own index, and any other id throws.
        /// </summary>
        public async Task<IndexFile> FindItemByPath(Guid lockerId, string relativePath)
        {
            if (lockerId.IsEmpty())
            {
                return await Task.Run(() => _trashBinIndexManager.FindItemByPath(relativePath));
            }

            if (_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager))
            {
                return await Task.Run(() => lockerIndexManager.FindItemByPath(relativePath));
            }

            throw new FileIndexOperationException($"Index manager for locker with id `{lockerId}` has not been registered.");
        }

        /// <summary>
        /// Both managers already return tasks, so they are awaited directly without Task.Run.
        /// </summary>
        public async Task<long> GetLockerSize(Guid lockerId)
        {
            if (lockerId.IsEmpty())
            {
                return await _trashBinIndexManager.GetTotalSize();
            }

            if (_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager))
            {
                return await lockerIndexManager.GetTotalSize();
            }

            throw new FileIndexOperationException($"Index manager for locker with id `{lockerId}` has not been registered.");
        }

        /// <summary>
        /// For the trash bin the path is not passed on; the trash bin is subscribed as a whole.
        /// </summary>
        public async Task Subscribe(Guid lockerId, string path)
        {
            if (lockerId.IsEmpty())
            {
                await _trashBinIndexManager.Subscribe();
                return;
            }

            if (_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager))
            {
                await lockerIndexManager.Subscribe(path);
                return;
            }

            throw new FileIndexOperationException($"Index manager for locker with id `{lockerId}` has not been registered.");
        }

        /// <summary>
        /// Unlike the other public methods, an unknown locker is not an error here; the call
        /// returns without doing anything. An empty id is looked up in the map like any other id
        /// rather than routed to the trash bin.
        /// </summary>
        public async Task Unsubscribe(Guid lockerId, string path)
        {
            if (!_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager))
            {
                return;
            }

            await lockerIndexManager.Unsubscribe(path);
        }

        /// <summary>
        /// An existing entry is never replaced. A locker the tray no longer knows is removed, and a
        /// known locker already in the map is left as it is. Only a locker new to the map gets a
        /// manager from the factory, and that manager is then registered with the thumbnail
        /// manager.
        /// </summary>
        private void AddOrUpdateLocker(Guid lockerId)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);
            if (locker == null)
            {
                RemoveLocker(lockerId);
                return;
            }

            if (_lockerIndexManagers.TryGetValue(lockerId, out _))
            {
                return;
            }

            var lockerIndexManager = _lockerIndexManagerFactory.CreateManagerForLocker(locker);
            _lockerIndexManagers.TryAdd(lockerId, lockerIndexManager);
            _fileIndexThumbnailManager.RegisterLockerIndexManager(lockerId, lockerIndexManager);
        }

        /// <summary>
        /// Unlike AddOrUpdateLocker, this does not remove a locker the tray has lost.
        /// </summary>
        private void TryAddLocker(Guid lockerId)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);
            if (locker == null)
            {
                return;
            }

            // The manager is created before TryAdd. If the id is already present, TryAdd returns
            // false, and the new manager is neither stored nor registered with the thumbnail
            // manager.
            var lockerIndexManager = _lockerIndexManagerFactory.CreateManagerForLocker(locker);
            if (_lockerIndexManagers.TryAdd(lockerId, lockerIndexManager))
            {
                _fileIndexThumbnailManager.RegisterLockerIndexManager(lockerId, lockerIndexManager);
            }
        }

        /// <summary>
        /// Only the map entry is removed; an id that is not in the map is ignored.
        /// </summary>
        private void RemoveLocker(Guid lockerId)
        {
            _lockerIndexManagers.TryRemove(lockerId, out _);
        }

        /// <summary>
        /// When the locker has no manager yet, TryAddLocker creates one and the method calls itself
        /// once with isRetry true, and that inner call does the initialization. Example: on the
        /// first mount of a new locker the lookup misses, TryAddLocker adds a manager, the retry
        /// finds it and calls InitializeForMountedPath, and the outer call then returns at the null
        /// check. If the tray does not know the locker, the retry misses again and returns, so the
        /// recursion never goes deeper than one level.
        /// </summary>
        private async Task InitializeLockerIndex(Guid lockerId, string mountedPath, bool isRetry)
        {
            if (!_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager))
            {
                if (isRetry)
                {
                    return;
                }

                TryAddLocker(lockerId);
                await InitializeLockerIndex(lockerId, mountedPath, true);
            }

            // After the retry path the local variable is still null from the failed lookup, so the
            // outer call stops here and the manager is not initialized twice.
            if (lockerIndexManager == null)
            {
                return;
            }

            await lockerIndexManager.InitializeForMountedPath(mountedPath);
        }

        /// <summary>
        /// The manager stays in the map after it is uninitialized, so a later mount finds it and
        /// initializes it again for the new path.
        /// </summary>
        private async Task SaveLockerIndex(Guid lockerId, string mountedPath)
        {
            if (!_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager) || lockerIndexManager == null)
            {
                return;
            }

            await lockerIndexManager.UninitializeMountedPath();
        }

        /// <summary>
        /// Passes a fresh file listing to the locker's manager; lockers without a manager are
        /// skipped without error.
        /// </summary>
        private async Task BroadcastLockerContents(Guid lockerId, RalveRiaFileInfo[] files)
        {
            if (!_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager) || lockerIndexManager == null)
            {
                return;
            }

            await lockerIndexManager.ProcessFileSystemContents(files);
        }

        private async Task HandleFileStatusUpdate(Guid lockerId, RalveRiaFileInfo[] files)
        {
            if (!_lockerIndexManagers.TryGetValue(lockerId, out var lockerIndexManager) || lockerIndexManager == null)
            {
                return;
            }

            await lockerIndexManager.ProcessFileStatusChanges(files);
        }

        /// <summary>
        /// Trash bin items are processed for the given locker before the change is broadcast. If
        /// processing throws, no broadcast is sent and the exception reaches the calling handler,
        /// which logs it.
        /// </summary>
        private async Task BroadcastTrashBinContents(Guid lockerId, RalveRiaTreeMetadataNodeInfo[] treeMetadataNodes)
        {
            await _trashBinIndexManager.ProcessFileSystemContents(lockerId, treeMetadataNodes);
            await _trashBinIndexManager.BroadcastTrashBinContentsChange();
        }

        /// <summary>
        /// This handler does its work synchronously and returns an already completed task.
        /// </summary>
        public Task Handle(LockerUpdated notification, CancellationToken cancellationToken)
        {
            try
            {
                AddOrUpdateLocker(notification.Locker.LockerId);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while handling LockerUpdated.", ex);
            }

            return Task.CompletedTask;
        }

        public Task Handle(LockersUpdated notification, CancellationToken cancellationToken)
        {
            // Each locker has its own try block, so one failing locker does not stop the rest of
            // the batch from being added or removed.
            foreach (var lockerWithErrors in notification.Lockers)
            {
                try
                {
                    AddOrUpdateLocker(lockerWithErrors.LockerId);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error occurred while handling {nameof(LockersUpdated)} for locker `{lockerWithErrors.LockerId}`.", ex);
                }
            }

            return Task.CompletedTask;
        }

        public Task Handle(LockerRemoved notification, CancellationToken cancellationToken)
        {
            try
            {
                RemoveLocker(notification.LockerId);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while handling LockerRemoved.", ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts the mount flow with isRetry false, so a locker that has no manager yet gets one
        /// created on its first mount.
        /// </summary>
        public async Task Handle(LockerMounted notification, CancellationToken cancellationToken)
        {
            try
            {
                await InitializeLockerIndex(notification.LockerId, notification.MountPath, false);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while handling LockerMounted.", ex);
            }
        }

        /// <summary>
        /// Uninitializes the locker's manager before the unmount completes; any error is logged and
        /// does not reach the publisher.
        /// </summary>
        public async Task Handle(LockerUnmounting request, CancellationToken cancellationToken)
        {
            try
            {
                await SaveLockerIndex(request.LockerId, request.MountPath);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while handling LockerUnmounting.", ex);
            }
        }

        public async Task Handle(LockerContentsAvailable notification, CancellationToken cancellationToken)
        {
            try
            {
                await BroadcastLockerContents(notification.Locker.LockerId, notification.Files);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while handling LockerContentsAvailable.", ex);
            }
        }

        /// <summary>
        /// Status changes for lockers without a manager are dropped without logging.
        /// </summary>
        public async Task Handle(LockerFileStatusUpdated notification, CancellationToken cancellationToken)
        {
            try
            {
                await HandleFileStatusUpdate(notification.LockerId, notification.Files);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while handling LockerFileStatusUpdated.", ex);
            }
        }

        public async Task Handle(TrashBinContentsAvailable notification, CancellationToken cancellationToken)
        {
            try
            {
                await BroadcastTrashBinContents(notification.LockerId, notification.Files);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while handling TrashBinContentsAvailable.", ex);
            }
        }
    }
}
