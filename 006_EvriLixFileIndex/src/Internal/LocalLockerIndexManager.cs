/*
 * Specializes the shared locker index for a locker whose contents come from a local scan. Cache
 * managers come from a factory. After the base initialization, a scanner is started and given this
 * instance together with a cancellation token. A full-contents report repopulates the cache and
 * sends subscribers a reset. A directory report is reconciled against the cache, and only the
 * differences are applied and broadcast. Both paths then request thumbnails and log exceptions
 * rather than rethrowing them. Dispose cancels the token that the scanner received.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Factories;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.FileIndex.Internal.Extensions;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileIndex.Internal
{
    internal class LocalLockerIndexManager : LockerIndexManager, ILocalLockerIndexManager, IDisposable
    {
        private readonly ILockerFileCacheManagerFactory _fileCacheManagerFactory;
        private readonly ILocalLockerContentScanner _localLockerContentScanner;
        private readonly ILockerManager _lockerManager;
        private readonly IMelranexLogger _logger;
        /// <summary>
        /// One token source per instance. It is shared by every scan started through
        /// InitializeForMountedPath and is cancelled only in Dispose.
        /// </summary>
        private readonly CancellationTokenSource _scannerCts = new CancellationTokenSource();

        public LocalLockerIndexManager(
            Guid lockerId,
            ILockerFileCacheManagerFactory fileCacheManagerFactory,
            ILocalLockerContentScanner localLockerContentScanner,
            ILockerContentReconciler localLockerContentReconciler,
            ILockerFileSystemUpdateManager lockerFileSystemUpdateManager,
            IPathSubscriptionManager pathSubscriptionManager,
            IFileIndexThumbnailManager fileIndexThumbnailManager,
            ILockerManager lockerManager,
            IMelranexLogger logger) : base(
            lockerId,
            lockerFileSystemUpdateManager,
            pathSubscriptionManager,
            localLockerContentReconciler,
            fileIndexThumbnailManager,
            lockerManager,
            logger)
        {
            _fileCacheManagerFactory = fileCacheManagerFactory;
            _localLockerContentScanner = localLockerContentScanner;
            _lockerManager = lockerManager;
            _logger = logger;
        }

        protected override ILockerFileCacheManager CreateCacheManagerForLocker(string mountedPath)
        {
            return _fileCacheManagerFactory.CreateCacheManager(mountedPath);
        }

        public override async Task InitializeForMountedPath(string mountedPath)
        {
            await base.InitializeForMountedPath(mountedPath);
            // The scan is not awaited, so initialization finishes once the base work is done.
            // ContinueWith runs HandleScanErrors whenever the scan task completes, which keeps a
            // failed scan from going unobserved.
            _localLockerContentScanner.ScanAsync(mountedPath, this, _scannerCts.Token)
                .ContinueWith(HandleScanErrors);
        }

        public async Task ProcessLocalFileSystemContents(IndexFile[] files)
        {
            Guard.NotNull(files, nameof(files));

            // Before initialization or after uninitialization the report is ignored, so nothing is
            // written to a missing cache.
            if (string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager is null)
            {
                return;
            }

            try
            {
                var locker = _lockerManager.FindLocker(LockerId);
                // If the locker is not found, UpToDate is used as the sync status. The base
                // ProcessFileSystemContents uses Pending in the same case.
                await LockerFileCacheManager
                    .PopulateIndexFromLockerContents(files, locker?.SyncStatus ?? LockerStatus.UpToDate);

                var totalSize = await LockerFileCacheManager.GetTotalTreeSize();
                // Subscribers get the reported files as given, not a fresh listing of the cache.
                await PathSubscriptionManager.HandleLockerContentsReset(LockerId, files, totalSize);

                FileIndexThumbnailManager.RetrieveThumbnails(LockerId, MountedPath, files);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error processing local file contents update for locker `{LockerId}`.", ex);
            }
        }

        public async Task ProcessLocalFileSystemDirectoryContent(IndexFile[] files, string relativePath)
        {
            Guard.NotNull(files, nameof(files));
            Guard.NotNull(relativePath, nameof(relativePath));

            // An empty directory report returns early here. An empty full-contents report in
            // ProcessLocalFileSystemContents still repopulates the cache.
            if (files.Length == 0 || string.IsNullOrEmpty(MountedPath) || LockerFileCacheManager is null)
            {
                return;
            }

            try
            {
                // Compares the reported files under relativePath with what the cache holds for
                // that folder. Only added, updated or removed entries come back as changes.
                var changes = LockerContentReconciler.ReconcileIndexFilesWithCache(
                    LockerFileCacheManager, files, relativePath);
                if (changes.IsEmpty())
                {
                    return;
                }

                await LockerFileCacheManager.ProcessIndexChanges(changes);

                var totalSize = await LockerFileCacheManager.GetTotalTreeSize();
                await PathSubscriptionManager.HandleFilesChange(LockerId,
                    new FileIndexChanges(MountedPath, changes), totalSize);

                // Thumbnails are requested for added and updated files only; deleted files get no
                // request.
                FileIndexThumbnailManager.RetrieveThumbnails(LockerId, MountedPath, changes.AddedFiles);
                FileIndexThumbnailManager.RetrieveThumbnails(LockerId, MountedPath, changes.UpdatedFiles);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error processing local file system update for locker `{LockerId}`.", ex);
            }
        }

        private void HandleScanErrors(Task scanTask)
        {
            // A scan that finished normally has no exception and logs nothing.
            if (scanTask.Exception is null)
            {
                return;
            }

            // Task.Exception is an AggregateException, so cancellation is detected from its first
            // inner exception. That case is logged with a message only, without the exception.
            if (scanTask.Exception.InnerException is OperationCanceledException)
            {
                _logger.Error("Scan operation has been cancelled.");
            }
            else
            {
                _logger.Error("An error has occurred while scanning locker contents.", scanTask.Exception);
            }
        }

        public void Dispose()
        {
            // The token is cancelled before the source is disposed, so a running scan sees
            // cancellation rather than a disposed token source.
            if (!(_scannerCts is null))
            {
                if (!_scannerCts.IsCancellationRequested)
                {
                    _scannerCts.Cancel();
                }

                _scannerCts.Dispose();
            }
        }
    }
}
