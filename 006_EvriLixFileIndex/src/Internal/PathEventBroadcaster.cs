/*
 * Sends index updates for one subscribed folder to a client through the gRPC event service. Each
 * broadcast first narrows the data through IFileIndexFilter to entries whose parent path equals
 * the subscribed path, then calls the service. A failed result or any exception is logged rather
 * than thrown, so a caller looping over several subscriptions carries on. File change broadcasts
 * are skipped when nothing is left after filtering, while content resets and status changes are
 * always sent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.FileIndex.Abstract;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Services.Abstract;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileIndex.Internal
{
    /// <summary>
    /// Class that sends events to the Tray.
    /// </summary>
    [AppScope(Scope.TreeView, true)]
    internal class PathEventBroadcaster : IPathEventBroadcaster
    {
        /// <summary>
        /// Transport for all three event kinds; each call returns a result whose Success flag and
        /// Error are checked below.
        /// </summary>
        private readonly IFileIndexEventGrpcService _fileIndexEventGrpcService;
        /// <summary>
        /// Supplies the parent-path test used to keep only direct children of the subscribed path.
        /// </summary>
        private readonly IFileIndexFilter _fileIndexFilter;
        private readonly IMelranexLogger _logger;
        
        public PathEventBroadcaster(
            IFileIndexFilter fileIndexFilter,
            IFileIndexEventGrpcService fileIndexEventGrpcService,
            IMelranexLogger logger)
        {
            _fileIndexEventGrpcService = fileIndexEventGrpcService;
            _fileIndexFilter = fileIndexFilter;
            _logger = logger;
        }

        /// <summary>
        /// Filters the changes for the given path and sends them via a gRPC call to the Client.
        /// </summary>
        /// <param name="lockerId">The Locker Id whose index's contents changed.</param>
        /// <param name="subscribedPath">The path that opened the content listing for the subscription.</param>
        /// <param name="fileIndexChanges">The changes to broadcast.</param>
        /// <param name="totalLockerSize">The total size of the Locker.</param>
        public async Task BroadcastFilesChanges(Guid lockerId, string subscribedPath, FileIndexChanges fileIndexChanges, long totalLockerSize)
        {
            try
            {
                // All three change lists are filtered against the same subscribed path before the
                // emptiness check below.
                var updatedFileIndexChanges = GetChangesForPath(fileIndexChanges, subscribedPath);
                bool changesPresent = updatedFileIndexChanges.AddedFiles.Length != 0
                                      || updatedFileIndexChanges.RemovedFiles.Length != 0
                                      || updatedFileIndexChanges.UpdatedFiles.Length != 0;
                // Returning here means a subscription sees no event when every change happened in
                // other folders.
                if (!changesPresent)
                {
                    return;
                }

                var result = await _fileIndexEventGrpcService.BroadcastPathContentsChangeEvent(lockerId, subscribedPath, updatedFileIndexChanges, totalLockerSize);
                if (!result.Success)
                {
                    // A failed result is only logged; the method still completes normally and
                    // nothing is retried.
                    _logger.Error($"Index changes broadcast IPC call returned error `{result.Error}`.");
                }
            }
            catch (Exception e)
            {
                // Catching everything keeps one failing subscription from stopping broadcasts to
                // the remaining paths.
                _logger.Error("Unexpected error while broadcasting file changes.", e);
            }
        }

        /// <summary>
        /// Filters the result for the given path and sends them via IPC to the Tray.
        /// </summary>
        /// <param name="lockerId">The Locker id whose children to reset.</param>
        /// <param name="subscribedPath">The path that opened the Index content listing for the subscription.</param>
        /// <param name="indexFiles">The files to send to the client.</param>
        /// <param name="totalLockerSize">The total size of the Locker.</param>
        public async Task BroadcastPathContentsReset(Guid lockerId, string subscribedPath, IndexFile[] indexFiles, long totalLockerSize)
        {
            try
            {
                // An empty locker id marks the trash bin index, whose full list is sent regardless
                // of subscribedPath.
                bool isTrashBinIndex = lockerId.IsEmpty();
                var updatedIndexFiles = isTrashBinIndex
                    ? indexFiles
                    : FilterFilesForPath(indexFiles, subscribedPath);

                // Resets are sent even when filtering leaves an empty array, so the client can
                // clear the folder's listing.
                var result = await _fileIndexEventGrpcService.BroadcastPathContentsResetEvent(lockerId, subscribedPath, updatedIndexFiles, totalLockerSize);
                if (!result.Success)
                {
                    _logger.Error($"Content reset broadcast IPC call returned error `{result.Error}`.");
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unexpected error while broadcasting content reset.", e);
            }
        }

        public async Task BroadcastFileStatusChange(Guid lockerId, string subscribedPath, FileStatusChange[] changes)
        {
            try
            {
                // Status changes are filtered by path only, then sent even when none remain.
                var updatedChanges = FilterChangesForPath(changes, subscribedPath);

                var result = await _fileIndexEventGrpcService.BroadcastFileStatusChangeEvent(lockerId, subscribedPath, updatedChanges);
                if (!result.Success)
                {
                    _logger.Error($"File status change broadcast IPC call returned error `{result.Error}`.");
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unexpected error while broadcasting file status change.", e);
            }
        }

        /// <summary>
        /// Builds a new changes object rather than editing the input, because the same input is
        /// filtered again for each subscribed path.
        /// </summary>
        private FileIndexChanges GetChangesForPath(FileIndexChanges fileIndexChanges, string path)
        {
            var filteredAddedFiles = FilterFilesForPath(fileIndexChanges.AddedFiles, path);
            var filteredRemovedFiles = FilterFilesForPath(fileIndexChanges.RemovedFiles, path);
            var filteredUpdatedFiles = FilterFilesForPath(fileIndexChanges.UpdatedFiles, path);
            var updatedFileIndexChanges = new FileIndexChanges
            {
                AddedFiles = filteredAddedFiles,
                RemovedFiles = filteredRemovedFiles,
                UpdatedFiles = filteredUpdatedFiles,
                MountPath = fileIndexChanges.MountPath
            };

            return updatedFileIndexChanges;
        }

        private IndexFile[] FilterFilesForPath(IndexFile[] files, string path)
        {
            // After the parent-path match, DistinctBy keeps only the first entry for each
            // NameWithExtension. For example, if two entries named a.txt both sit in the
            // subscribed folder, only the earlier one is sent.
            return files
                .Where(x => _fileIndexFilter.MatchesPathFilter(x, path))
                .DistinctBy(x => x.NameWithExtension)
                .ToArray();
        }

        private FileStatusChange[] FilterChangesForPath(FileStatusChange[] changes, string path)
        {
            // Uses the string overload of the path test on the change's RelativePath, and removes
            // no duplicates.
            return changes
                .Where(x => _fileIndexFilter.MatchesPathFilter(x.RelativePath, path))
                .ToArray();
        }
    }
}
