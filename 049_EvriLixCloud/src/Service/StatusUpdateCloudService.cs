/*
 * Sends locker file statuses and per-file sync progress to the client over gRPC. UpdateStatuses
 * reads the locker's content, resets the statuses of the chosen files and sends the whole result
 * in one call. UpdateSyncStatus first drops progress events that belong to a remote delete, using
 * a concurrent dictionary shared across calls. It then passes the remaining events one file at a
 * time through an aggregator built on the progress gRPC service.
 */
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.EventArguments;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Data.Contracts;

namespace EvriLix.Cloud.Service
{
    public class StatusUpdateCloudService : IStatusUpdateCloudService
    {
        private readonly INLCoreContentsService _ralveRiaContentsService;
        private readonly IClientCloudGrpcService _clientCloudGrpcService;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        /// <summary>
        /// Keys are file paths exactly as given in progress events. A present key marks a file in a
        /// remote delete; the value is the first status seen, because TryAdd never overwrites.
        /// </summary>
        private readonly ConcurrentDictionary<string, CloudProgressStatus> _filesInProgress =
            new ConcurrentDictionary<string, CloudProgressStatus>();

        private readonly CloudFileProgressUpdateAggregator _cloudFileProgressUpdateAggregator;

        public StatusUpdateCloudService(
            ICloudFileSyncProgressGrpcService cloudFileSyncProgressGrpcService,
            INLCoreContentsService ralveRiaContentsService,
            IClientCloudGrpcService clientCloudGrpcService,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _ralveRiaContentsService = ralveRiaContentsService;
            _clientCloudGrpcService = clientCloudGrpcService;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;

            // The aggregator gets both the single-file and multiple-file gRPC update methods; this
            // class only calls its single-file entry point.
            _cloudFileProgressUpdateAggregator = new CloudFileProgressUpdateAggregator(
                cloudFileSyncProgressGrpcService.UpdateSingleFileSyncStatus,
                cloudFileSyncProgressGrpcService.UpdateMultipleFilesSyncStatus
            );
        }

        /// <summary>
        /// An empty files array means every file in the locker. Example: three files, one
        /// offloaded, gives all three in the result, with the other two set to NotConnected and
        /// defaultStatus. Offloaded files are included but left unchanged.
        /// </summary>
        public async Task<Result> UpdateStatuses(RalveRiaFileInfo[] files, EvriLix.Data.Lockers.Locker locker, FileStatus defaultStatus)
        {
            try
            {
                var filesList = new List<RalveRiaFileInfo>();
                var result = await _ralveRiaContentsService.GetLockerContent(locker);

                if (result.Success)
                {
                    var fileIdsToUpdate =
                        files.Length == 0
                            ? result.Files.SelectToArray(f => f.Id)
                            : files.SelectToArray(f => f.Id);

                    foreach (var fileId in fileIdsToUpdate)
                    {
                        var file = result.Files.FirstOrDefault(f => f.Id == fileId);

                        // Ids missing from the fetched content are skipped, so the list can be
                        // shorter than files.
                        if (file == null)
                        {
                            continue;
                        }

                        // Don't set synced status here, only update status if file not offloaded
                        if (file.SyncStatus != SyncStatus.Offloaded)
                        {
                            file.SyncStatus = SyncStatus.NotConnected;
                            file.FileStatus = defaultStatus;
                        }
                        
                        filesList.Add(file);
                    }
                }

                // If the content fetch fails, the result is still sent with Success false, its
                // Error, and an empty file list.
                var updatedResult = new RalveRiaCloudContentsResult()
                {
                    Success = result.Success,
                    Error = result.Error,
                    Files = filesList.ToArray()
                };

                UpdateStatuses(locker.LockerId, updatedResult);
            }
            catch (Exception exception)
            {
                _logger.Error("Failed to Update statuses", exception);
                _ralveRiaErrorReporter.ReportError(exception);
                return Result.Fail("");
            }

            return Result.Ok();
        }

        /// <summary>
        /// Trace for one path: RemoveStarted adds it and returns true; Removing returns true and
        /// keeps the first status; Removed deletes the key and returns true; a later Uploading
        /// event finds no key and returns false. A Removed event for an untracked path also returns
        /// false.
        /// </summary>
        private bool IsRemoteDeleteProgress(NLCloudProgressEventArgs e)
        {
            if (e.Status == CloudProgressStatus.Removing || e.Status == CloudProgressStatus.RemoveStarted || _filesInProgress.ContainsKey(e.File))
            {
                if (e.Status == CloudProgressStatus.Removed)
                {
                    _filesInProgress.TryRemove(e.File, out _);
                    return true;
                }
                _filesInProgress.TryAdd(e.File, e.Status);
                return true;
            }

            return false;
        }

        public async Task UpdateSyncStatus(NLCloudProgressEventArgs eventArgs)
        {
            if (IsRemoteDeleteProgress(eventArgs))
            {
                return;
            }

            // StatusCode is always Synced. Status is Offloaded whenever IsOffloaded is set,
            // whatever the progress status, and separators in the path are normalized.
            var file = new NLCloudFile()
            {
                Name = eventArgs.File.FixPathSeparators(),
                Status = eventArgs.IsOffloaded ? FileStatus.Offloaded : eventArgs.Status.ToFileStatus(),
                StatusCode = SyncStatus.Synced,
                Direction = eventArgs.Status.ToDirectionEnum(),
            };

            try
            {
                await _cloudFileProgressUpdateAggregator.UpdateSingleFileSyncStatus(
                    eventArgs.Locker.LockerId,
                    eventArgs.TotalProgress,
                    file
                );
            }
            catch (Exception exception)
            {
                // Aggregator failures are only logged; they are not sent to the error reporter,
                // and the caller still gets a completed task.
                _logger.Error("Failed to Update single file sync status", exception);
            }
        }

        private void UpdateStatuses(Guid lockerId, RalveRiaCloudContentsResult syncResult)
        {
            _clientCloudGrpcService.UpdateLockerSyncStatus(lockerId, syncResult);
        }
    }
}
