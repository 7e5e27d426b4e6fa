/*
 * Runs copy, move, delete, import and export requests by building an operation through the file
 * system manager, attaching the shared progress handler (and, for copy, move, import and locker
 * copy, the collision resolver), then awaiting its execution. Every item-based method returns a
 * completed, empty result for a null or empty array without touching the file system. When
 * discovery finishes, each item-based method reports an attempt to analytics, and after execution
 * it reports the completed items. The locker named in analytics comes from either the destination
 * or the first item's path, depending on the method. Import may also request a sync of the
 * destination locker through the mediator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Shared.Services.FileOperation
{
    [AppScope(Scope.Global, shouldLog: true)]
    public class FileOperationService: IFileOperationService
    {
        /// <summary>
        /// The same handler and resolver instances are assigned to every operation this service
        /// builds.
        /// </summary>
        private readonly IFileSystemOperationProgressHandler _fileSystemOperationProgressHandler;
        private readonly IFileSystemOperationCollisionResolver _fileSystemOperationCollisionResolver;
        /// <summary>
        /// Resolves the locker for a path; used here both to tag analytics events and to choose the
        /// move type.
        /// </summary>
        private readonly IDestinationPathLockerRetriever _destinationPathLockerRetriever;
        private readonly IFileEventsWrapper _fileEventsWrapper;
        private readonly IMediator _mediator;
        private readonly IFileSystemManager _fileSystemManager;

        public FileOperationService(
            IFileSystemOperationProgressHandler fileSystemOperationProgressHandler,
            IFileSystemOperationCollisionResolver fileSystemOperationCollisionResolver,
            IDestinationPathLockerRetriever destinationPathLockerRetriever,
            IFileEventsWrapper fileEventsWrapper,
            IMediator mediator,
            IUserSettingsManager userSettingsManager,
            IFileSystemManager fileSystemManager
        )
        {
            _fileSystemManager = fileSystemManager;
            _mediator = mediator;
            _fileSystemOperationProgressHandler = fileSystemOperationProgressHandler;
            _fileSystemOperationCollisionResolver = fileSystemOperationCollisionResolver;
            _destinationPathLockerRetriever = destinationPathLockerRetriever;
            _fileEventsWrapper = fileEventsWrapper;
        }

        /// <summary>
        /// The locker is resolved from the destination before execution, so both the attempt and
        /// the success events name the destination locker.
        /// </summary>
        public async Task<FileSystemOperationResult> CopyFiles(FileStructureItem[] items, string destination)
        {
            if (items == null || items.Length == 0)
            {
                return GetResultOnNoFiles();
            }

            var destinationFolder = new Folder(destination);
            var locker = _destinationPathLockerRetriever.GetLocker(destination);

            var fileOperation = _fileSystemManager.Copy(items, destinationFolder);
            fileOperation.ProgressHandler = _fileSystemOperationProgressHandler;
            fileOperation.CollisionResolver = _fileSystemOperationCollisionResolver;
            // The handler receives the discovered item list, so the attempt event reflects what
            // discovery found rather than the input array.
            fileOperation.DiscoveryCompleted += (o, il) =>
            {
                _fileEventsWrapper.SendCopyFileAttemptToAnalytics(locker, _fileSystemManager.GetFileSystemForAnalytics(il));
            };
            var result = await fileOperation.ExecuteAsync();
            // Sent once ExecuteAsync returns, whatever the outcome, and built only from
            // CompletedItems, so a partly failed copy reports just the items that finished; an
            // exception from ExecuteAsync skips it.
            _fileEventsWrapper.SendCopyFileSuccessToAnalytics(locker, _fileSystemManager.GetFileSystemForAnalytics(result.CompletedItems));
            return result;
        }

        public async Task<FileSystemOperationResult> MoveFiles(FileStructureItem[] items, string destination)
        {
            if (items == null || items.Length == 0)
            {
                return GetResultOnNoFiles();
            }

            var destinationFolder = new Folder(destination);
            // Example: if GetLocker returns lockers that compare equal for the first item's path
            // and for the destination, the result is InternalMove; otherwise it is
            // CopyAndSafeDelete.
            var destinationLocker = _destinationPathLockerRetriever.GetLocker(destination);
            // Only the first item's locker is compared, so a batch from mixed sources is treated
            // by where its first item lives; a move within talleto is internal, any other is
            // copy then safe delete.
            var moveType = _destinationPathLockerRetriever.GetLocker(items.First().Path) == destinationLocker
                ? MoveOperationType.InternalMove
                : MoveOperationType.CopyAndSafeDelete;

            var fileOperation = _fileSystemManager.Move(items, destinationFolder, moveType);
            fileOperation.ProgressHandler = _fileSystemOperationProgressHandler;
            fileOperation.CollisionResolver = _fileSystemOperationCollisionResolver;
            fileOperation.DiscoveryCompleted += (o, il) =>
            {
                _fileEventsWrapper.SendMoveFileAttemptToAnalytics(destinationLocker, _fileSystemManager.GetFileSystemForAnalytics(il));
            };
            var result = await fileOperation.ExecuteAsync();
            _fileEventsWrapper.SendMoveFileSuccessToAnalytics(destinationLocker, _fileSystemManager.GetFileSystemForAnalytics(result.CompletedItems));
            return result;
        }

        /// <summary>
        /// Copies the whole folder at source into destination; unlike the item methods it has no
        /// empty-input guard and sends no analytics.
        /// </summary>
        public async Task<FileSystemOperationResult> CopyLockers(string source, string destination)
        {
            var sourceFolder = new Folder(source);
            var destinationFolder = new Folder(destination);

            var fileOperation = _fileSystemManager.Copy(sourceFolder, destinationFolder);
            fileOperation.ProgressHandler = _fileSystemOperationProgressHandler;
            fileOperation.CollisionResolver = _fileSystemOperationCollisionResolver;

            return await fileOperation.ExecuteAsync();
        }

        /// <summary>
        /// No collision resolver is attached here, unlike copy and move.
        /// </summary>
        public async Task<FileSystemOperationResult> DeleteFiles(FileStructureItem[] items)
        {
            if (items == null || items.Length == 0)
            {
                return GetResultOnNoFiles();
            }

            var fileOperation = _fileSystemManager.Delete(items, false);
            // Only the first item's path is used, so a batch drawn from several lockers is
            // reported under that one locker.
            var locker = _destinationPathLockerRetriever.GetLocker(items.First().Path);
            fileOperation.ProgressHandler = _fileSystemOperationProgressHandler;
            fileOperation.DiscoveryCompleted += (o, il) =>
            {
                _fileEventsWrapper.SendDeleteFileAttemptToAnalytics(locker, _fileSystemManager.GetFileSystemForAnalytics(il));
            };
            var result = await fileOperation.ExecuteAsync();
            _fileEventsWrapper.SendDeleteFileSuccessToAnalytics(locker, _fileSystemManager.GetFileSystemForAnalytics(result.CompletedItems));
            return result;
        }

        /// <summary>
        /// A plain copy when deleteSourceFiles is false, otherwise a copy followed by a safe delete
        /// of the sources; actionType is forwarded to both analytics events.
        /// </summary>
        public async Task<FileSystemOperationResult> ImportFiles(FileStructureItem[] items, string destination,
            bool deleteSourceFiles,  FileActionType actionType)
        {
            if (items == null || items.Length == 0)
            {
                return GetResultOnNoFiles();
            }

            var destinationFolder = new Folder(destination);
            var locker = _destinationPathLockerRetriever.GetLocker(destination);
            // Read before the operation runs, so the check below uses the status the locker had at
            // the start rather than after the files were written.
            var lockerStatusAtStart = locker.SyncStatus;

            IFileSystemOperation fileOperation = !deleteSourceFiles
                ? _fileSystemManager.Copy(items, destinationFolder)
                : _fileSystemManager.Move(items, destinationFolder, MoveOperationType.CopyAndSafeDelete);

            fileOperation.ProgressHandler = _fileSystemOperationProgressHandler;
            fileOperation.CollisionResolver = _fileSystemOperationCollisionResolver;
            fileOperation.DiscoveryCompleted += (o, il) =>
            {
                _fileEventsWrapper.SendAddFileAttemptToAnalytics(locker, _fileSystemManager.GetFileSystemForAnalytics(il), actionType);
            };

            var result = await fileOperation.ExecuteAsync();
            // Sent before the Success check, so a failed import still reports whatever items
            // completed.
            _fileEventsWrapper.SendAddFileSuccessToAnalytics(locker, _fileSystemManager.GetFileSystemForAnalytics(result.CompletedItems), actionType);

            if (!result.Success)
            {
                return result;
            }

            // Example: a locker that was Synced when the import began gets a sync request; any
            // other starting status, or a failed import, returns without one.
            if (lockerStatusAtStart != LockerStatus.Synced)
            {
                return result;
            }

            // Requests a sync with offload enabled; the callback publishes FileOffloadRequired for
            // the same locker only when the sync result reports success.
            await _mediator.Publish(new LockerSyncRequired(locker.LockerId, r =>
            {
                if (r.Success)
                {
                    _mediator.Publish(new FileOffloadRequired(locker.LockerId));
                }
            })
            { WithOffload = true });

            return result;
        }

        /// <summary>
        /// The locker used for analytics comes from the first item's path, and no collision
        /// resolver is attached.
        /// </summary>
        public async Task<FileSystemOperationResult> ExportFiles(FileStructureItem[] items, string destination,
            bool deleteSourceFiles, AnalyticsCustomDim customDimension)
        {
            if (items == null || items.Length == 0)
            {
                return GetResultOnNoFiles();
            }

            var destinationFolder = new Folder(destination);
            var locker = _destinationPathLockerRetriever.GetLocker(items.First().Path);

            IFileSystemOperation fileOperation = !deleteSourceFiles
                ? _fileSystemManager.Copy(items, destinationFolder)
                : _fileSystemManager.Move(items, destinationFolder, MoveOperationType.CopyAndSafeDelete);

            fileOperation.ProgressHandler = _fileSystemOperationProgressHandler;
            fileOperation.DiscoveryCompleted += (o, li) =>
            {
                _fileEventsWrapper.SendExportDecryptedAttemptToAnalytics(locker,
                    _fileSystemManager.GetFileSystemForAnalytics(li),
                    deleteSourceFiles, customDimension);
            };
            var result = await fileOperation.ExecuteAsync();

            // The export success event is sent only when the whole operation succeeded, while the
            // per-file event below is always sent with whatever completed.
            if (result.Success)
            {
                // If locker is null, the null-conditional access makes the cloud flag false.
                _fileEventsWrapper.SendExportDecryptedSuccessToAnalytics(locker?.Type == LockerType.Cloud,
                    deleteSourceFiles, customDimension);
            }

            _fileEventsWrapper.SendExportDecryptedSuccessFilesToAnalytics(locker,
                _fileSystemManager.GetFileSystemForAnalytics(result.CompletedItems),
                deleteSourceFiles);

            return result;
        }

        /// <summary>
        /// Gives an empty request a new id, success true, Completed status and zero items and
        /// bytes, so callers see a finished no-op rather than null.
        /// </summary>
        private FileSystemOperationResult GetResultOnNoFiles()
        {
            return new FileSystemOperationResult(Guid.NewGuid(), true)
            {
                DiscoveredItems = new List<FileSystemOperationItem>(),
                CompletedItems = new List<FileSystemOperationItem>(),
                CompletedBytes = 0,
                DiscoveredBytes = 0,
                Status = FileSystemOperationStatus.Completed,
            };
        }
    }
}
