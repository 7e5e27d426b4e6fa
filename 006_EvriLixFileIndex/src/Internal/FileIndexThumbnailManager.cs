/*
 * Sends thumbnail requests for a locker to a retrieval service, and sends the icon changes that
 * service reports back to the locker's index manager. Index managers are stored by locker id. A
 * request or callback for an id with no registered manager is dropped without any error. For batch
 * requests, the full listing from the registered manager and the new files both go to a
 * reconciler, and only the reconciled data reaches the retrieval service. The constructor gives
 * the service a nested callback object that holds this instance, so finished batches come back
 * through the private ProcessBatchItems.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;

namespace EvriLix.FileIndex.Internal
{
    internal class FileIndexThumbnailManager : IFileIndexThumbnailManager
    {
        private readonly IFileThumbnailRetrievalService _fileThumbnailRetrievalService;
        private readonly ILockerIconUpdateReconciler _lockerIconUpdateReconciler;

        /// <summary>
        /// Keyed by locker id. Registration and every lookup go through this concurrent map, so
        /// calls from the retrieval service's callback can read it while managers are being
        /// registered.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ILockerIndexManager> _lockerManagers
            = new ConcurrentDictionary<Guid, ILockerIndexManager>();

        public FileIndexThumbnailManager(IFileThumbnailRetrievalService fileThumbnailRetrievalService,
            ILockerIconUpdateReconciler lockerIconUpdateReconciler)
        {
            _fileThumbnailRetrievalService = fileThumbnailRetrievalService;
            _lockerIconUpdateReconciler = lockerIconUpdateReconciler;
            _fileThumbnailRetrievalService.RegisterCallback(new FileThumbnailRetrievalServiceCallback(this));
        }

        public void RegisterLockerIndexManager(Guid lockerId, ILockerIndexManager lockerIndexManager)
        {
            // AddOrUpdate makes the last registration for a locker id win; an earlier manager for
            // the same id is replaced without notice.
            _ = _lockerManagers
                .AddOrUpdate(lockerId, _ => lockerIndexManager, (_, _) => lockerIndexManager);
        }

        public void RetrieveThumbnails(Guid parentLockerId, string lockerMountPath, IndexFile[] files)
        {
            if (!_lockerManagers.TryGetValue(parentLockerId, out var lockerIndexManager))
            {
                return;
            }

            // An empty path with infinite depth lists the whole locker. An empty filter returns
            // the items unfiltered. The reconciler can then compare every known item with the
            // incoming files, not just one folder.
            var listItemsOnPath = lockerIndexManager
                .ListItemsOnPath(string.Empty, RecursionDepth.Infinite, string.Empty);
            var reconciledData = _lockerIconUpdateReconciler
                .ReconcileExistingIconsWithNewFileData(listItemsOnPath, files);

            // Only the reconciled result is sent on to the service; the raw files array is never
            // passed.
            _fileThumbnailRetrievalService.RetrieveThumbnails(parentLockerId, lockerMountPath, reconciledData);
        }

        public void RetrieveThumbnails(Guid parentLockerId, string lockerMountPath, RalveRiaFileInfo[] files)
        {
            if (!_lockerManagers.TryGetValue(parentLockerId, out var lockerIndexManager))
            {
                return;
            }

            // Same flow as the IndexFile overload. Only the file type handed to the reconciler
            // differs.
            var listItemsOnPath = lockerIndexManager
                .ListItemsOnPath(string.Empty, RecursionDepth.Infinite, string.Empty);
            var reconciledData = _lockerIconUpdateReconciler
                .ReconcileExistingIconsWithNewFileData(listItemsOnPath, files);

            _fileThumbnailRetrievalService.RetrieveThumbnails(parentLockerId, lockerMountPath, reconciledData);
        }
        
        public void RetrieveThumbnail(Guid parentLockerId, string lockerMountPath, string relativeFilePath)
        {
            // A single-file request only checks that the locker is registered. It skips the
            // listing and the reconciler and passes the relative path straight to the service.
            if (!_lockerManagers.TryGetValue(parentLockerId, out _))
            {
                return;
            }

            _fileThumbnailRetrievalService.RetrieveThumbnail(parentLockerId, lockerMountPath, relativeFilePath);
        }

        private async Task ProcessBatchItems(Guid lockerId, FileIconChanges[] fileIconChanges)
        {
            // A batch for a locker unregistered since the request was made completes without doing
            // anything.
            if (!_lockerManagers.TryGetValue(lockerId, out var lockerIndexManager))
            {
                return;
            }

            await lockerIndexManager.ProcessFileIconChanges(fileIconChanges);
        }

        /// <summary>
        /// Adapter handed to the retrieval service in the constructor. It forwards each batch to
        /// the owning manager, so the service needs only this callback interface and not the
        /// manager itself.
        /// </summary>
        private class FileThumbnailRetrievalServiceCallback : IFileThumbnailRetrievalServiceCallback
        {
            private readonly FileIndexThumbnailManager _parent;

            public FileThumbnailRetrievalServiceCallback(FileIndexThumbnailManager parent)
            {
                _parent = parent;
            }

            public Task ProcessBatchItems(Guid lockerId, FileIconChanges[] fileIconChanges)
            {
                return _parent.ProcessBatchItems(lockerId, fileIconChanges);
            }
        }
    }
}
