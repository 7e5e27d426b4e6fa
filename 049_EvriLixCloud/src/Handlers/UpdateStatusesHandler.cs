/*
 * Turns cloud file metadata and live sync progress into file status updates. Run marks a chosen
 * set of locker files with one status and hands the batch to the locker service.
 * OnSyncProgressChanged receives per-file progress events, drops those belonging to a remote
 * delete, and sends the rest one by one to the progress service. The delete filter keeps its state
 * in a concurrent dictionary shared across events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Cloud.Contracts;
using EvriLix.Core.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Cloud.EventArguments;
using EvriLix.Cloud.NLSync;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging;
using EvriLix.SystemBase.Utils;
using NLCloudProgressEventArgs = EvriLix.Cloud.EventArguments.NLCloudProgressEventArgs;
using EvriLix.Cloud.Properties;

namespace EvriLix.Cloud.Handlers
{
    [AppScope(Scope.Background, true, AppUsing.Tray)]
    public class UpdateStatusesHandler : CloudOperationHandler, IUpdateStatusesHandler
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly ICloudFileSyncProgressGrpcService _cloudFileSyncProgressGrpcService;
        private readonly INLSyncClientManager _nlSyncClientManager;
        private readonly ILockerService _lockerService;
        /// <summary>
        /// Paths of files seen in a remote delete, keyed by the event's raw path; an entry stays
        /// until that file reports Completed.
        /// </summary>
        private ConcurrentDictionary<string, CloudProgressStatus> _filesInProgress = new ConcurrentDictionary<string, CloudProgressStatus>();

        public UpdateStatusesHandler(
            IInstanceLoader instanceLoader,
            ICloudFileSyncProgressGrpcService cloudFileSyncProgressGrpcService,
            INLSyncClientManager nlSyncClientManager,
            ILockerService lockerService
        ) : base(instanceLoader)
        {
            _cloudFileSyncProgressGrpcService = cloudFileSyncProgressGrpcService;
            _nlSyncClientManager = nlSyncClientManager;
            _lockerService = lockerService;
        }

        public override async Task<Result> Run([CanBeNull] params object[] parameters)
        {
            // Positional arguments are the files (null means all), the locker and the status to
            // apply.
            return await UpdateStatuses((IEnumerable<ICloudFile>)parameters[0], (Locker)parameters[1], (FileStatus)parameters[2]);
        }

        private async Task<Result> UpdateStatuses([CanBeNull] IEnumerable<ICloudFile> files, Locker locker, FileStatus defaultStatus)
        {
            var cloudSyncResult = new NLCloudSyncResult();

            try
            {
                var metadataResult = await _nlSyncClientManager.GetLockerMetaData(locker);
                if (metadataResult.Success)
                {
                    // A null files list falls back to every file in the metadata, so each one gets
                    // the default status.
                    files = files ?? metadataResult.Value.Files;
                    foreach (var file in files)
                    {
                        // Files are matched to metadata by Id; one without a match is left out.
                        // With four requested files of which three are in the metadata, the batch
                        // holds three; a repeated Id adds the same metadata object twice.
                        var cloudFile = metadataResult.Value.Files.FirstOrDefault(f => f.Id == file.Id);
                        if (cloudFile != null)
                        {
                            cloudFile.StatusCode = SyncStatus.Available;
                            cloudFile.Status = defaultStatus;
                            cloudSyncResult.Files.Add(cloudFile);
                        }
                    }
                }

                // Runs even when the metadata request failed, in which case an empty batch is
                // sent.
                UpdateStatuses(locker.LockerId, cloudSyncResult);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to Update statuses", ex);
                return Result.Fail(Strings.UploadHandler_InternalSyncError);
            }
            return Result.Ok();
        }

        private bool IsRemoteDeleteProgress(NLCloudProgressEventArgs e)
        {
            // Example: a Delete event adds the path; a later progress event for the same path is
            // also swallowed; Completed removes the path and is swallowed too, and later events
            // pass through again. TryAdd leaves an existing entry, so the first stored status is
            // kept.
            if (e.Status == CloudProgressStatus.Delete || e.Status == CloudProgressStatus.Deleted || _filesInProgress.ContainsKey(e.File))
            {
                if (e.Status == CloudProgressStatus.Completed)
                {
                    _filesInProgress.TryRemove(e.File, out _);
                    return true;
                }
                _filesInProgress.TryAdd(e.File, e.Status);
                return true;
            }
            return false;
        }

        public void OnSyncProgressChanged(object sender, NLCloudProgressEventArgs e)
        {
            if (IsRemoteDeleteProgress(e))
                return;

            // Progress updates are always sent as Unavailable, with the status and direction
            // mapped from the progress status.
            var cloudFile = new NLCloudFile
            {
                Name = e.File.FixPathSeparators(),
                Status = e.Status.ToFileStatus(),
                StatusCode = SyncStatus.Unavailable,
                Direction = e.Status.ToDirectionEnum()
            };

            try
            {
                _cloudFileSyncProgressGrpcService.UpdateSingleFileSyncStatus(e.Locker.LockerId, cloudFile);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so a bad update does not escape into the
                // event source.
                _logger.Error("Failed to Update single file sync status", ex);
            }
        }

        private void UpdateStatuses(Guid lockerId, NLCloudSyncResult syncResult)
        {
            _lockerService.OnStatusUpdate(new CloudFilesStatus(lockerId, syncResult));
        }
    }
}
