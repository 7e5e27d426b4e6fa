/*
 * Runs one locker sync from start to final status. SyncLocker marks the locker as syncing.
 * PerformLockerSync then runs the sync handler with a progress callback and raises success or
 * failure events. HandleResult refreshes file statuses from the cloud metadata and broadcasts the
 * outcome. HandleResult and MakeSyncFailedResult are protected, so derived code can broadcast a
 * result it built itself without running a sync. Status changes go out through the tray locker
 * manager, the mediator and the gRPC client service, and every batch-completed event from the sync
 * handler publishes a quota refresh request.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.EventArguments;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Extensions;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events.Cloud;
using StringExtensions = EvriLix.Core.Extensions.StringExtensions;
using EvriLix.Cloud.Helpers.Abstract;
using EvriLix.Core.Contracts;
using EvriLix.Core.Topics.Sync;
using RalveRiaFileInfoType = EvriLix.Data.Enums.CloudItemType;

namespace EvriLix.Cloud.Queue.Commands.Abstract
{
    internal abstract partial class SyncCommandHandlerBase
    {
        private readonly IStatusUpdateCloudService _statusUpdateCloudService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly ISyncEventsService _syncEventsService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IClientCloudGrpcService _clientCloudGrpcService;
        private readonly IMediator _mediator;
        private readonly ISyncLockerHandler _syncLockerHandler;
        private readonly ILockerContentsHandler _lockerContentsHandler;
        private readonly IRalveRiaDataConverter _ralveRiaDataConverter;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IStatusConvertHelper _statusConvertHelper;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;

        protected SyncCommandHandlerBase(IStatusUpdateCloudService statusUpdateCloudService, ITrayLockerManager trayLockerManager,
            ISyncEventsService syncEventsService, IKeyChainManager keyChainManager,
            IClientCloudGrpcService clientCloudGrpcService, ISyncLockerHandler syncLockerHandler,
            ILockerContentsHandler lockerContentsHandler, IRalveRiaDataConverter ralveRiaDataConverter,
            INLCoreErrorHelper ralveRiaErrorHelper,
            IMediator mediator, IUserSettingsManager userSettingsManager, IStatusConvertHelper statusConvertHelper)
        {
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _statusConvertHelper = statusConvertHelper;
            _userSettingsManager = userSettingsManager;
            _ralveRiaDataConverter = ralveRiaDataConverter;
            _mediator = mediator;
            _trayLockerManager = trayLockerManager;
            _syncEventsService = syncEventsService;
            _statusUpdateCloudService = statusUpdateCloudService;
            _syncLockerHandler = syncLockerHandler;
            _lockerContentsHandler = lockerContentsHandler;
            _clientCloudGrpcService = clientCloudGrpcService;
            _keyChainManager = keyChainManager;
            // From here on, each completed file batch reported by the sync handler publishes a
            // CloudQuotaUpdateRequired notification through the mediator.
            _syncLockerHandler.FilesBatchSyncCompleted += OnFilesBatchSyncCompleted;
        }

        protected async Task<RalveRiaSyncResult> SyncLocker(Locker currentLocker)
        {
            // The Syncing status is only provisional: BroadcastSyncOperationResult overwrites it
            // with the final status once the sync and post-processing are done.
            _trayLockerManager.UpdateLockerSyncStatus(currentLocker.LockerId, LockerStatus.NLLockerStatus_Syncing);

            RalveRiaSyncResult syncResult = await PerformLockerSync(currentLocker);

            // This runs on failure as well, so a failed sync still ends with an Error locker
            // status and a gRPC status update.
            await HandleResult(currentLocker, syncResult);

            // The caller gets the unprocessed result. File objects matched by metadata are updated
            // in place, so their new statuses show here too, but entries that exist only in the
            // metadata are not added.
            return syncResult;
        }

        protected async Task HandleResult(Locker currentLocker, RalveRiaSyncResult syncResult)
        {
            // PostProcessResults may return a new result object, so the broadcast must use
            // finalCloudStatus rather than syncResult.
            RalveRiaSyncResult finalCloudStatus = await PostProcessResults(currentLocker, syncResult);

            BroadcastSyncOperationResult(currentLocker, finalCloudStatus);
        }

        private async Task<RalveRiaSyncResult> PerformLockerSync(Locker currentLocker)
        {
            _syncEventsService.LockerSyncStart();

            var progressCallback = GetSyncProgressCallback(currentLocker);

            RalveRiaSyncResult result = await _syncLockerHandler.SyncLockerContents(currentLocker, progressCallback);

            // On failure, both the locker-level and the per-file failure events fire, and the
            // per-file event gets every file in the failed result.
            if (!result.Success)
            {
                _syncEventsService.SyncLockerFail(result);
                _syncEventsService.SyncFileFail(result.Files, currentLocker);
                return result;
            }

            _syncEventsService.SyncLockerSuccess(result, currentLocker);

            return result;
        }

        private Action<RalveRiaLockerSyncStatusReportUnit> GetSyncProgressCallback(Locker locker)
        {
            var progressCallback = new Action<RalveRiaLockerSyncStatusReportUnit>(
                (RalveRiaLockerSyncStatusReportUnit lockerSyncStatusReportUnit) =>
            {

                // Null reports are ignored outright, so they do not reset locker.SyncProgress.
                if (lockerSyncStatusReportUnit == null)
                {
                    return;
                }

                // Per-file progress is reported only when the unit carries a file update; the last
                // argument flags zero-byte files.
                if (lockerSyncStatusReportUnit.FileStatusUpdate != null)
                {
                    _statusUpdateCloudService.UpdateSyncStatus(
                        new NLCloudProgressEventArgs(
                            locker,
                            lockerSyncStatusReportUnit.FileStatusUpdate.Path,
                            lockerSyncStatusReportUnit.FileStatusUpdate.ProgressPercent,
                            lockerSyncStatusReportUnit.LockerProgress,
                            lockerSyncStatusReportUnit.FileStatusUpdate.ProgressStatus,
                            lockerSyncStatusReportUnit.FileStatusUpdate.FileSize == 0));
                }

                // The locker's overall progress is updated for every non-null report, including
                // those with no file update.
                locker.SyncProgress = lockerSyncStatusReportUnit.LockerProgress;
            });

            return progressCallback;
        }

        private async Task<RalveRiaSyncResult> PostProcessResults(Locker currentLocker,
            RalveRiaSyncResult result)
        {
            // The metadata refresh is skipped for non-cloud lockers, when no keychain secret is
            // set, or when the locker is paused; the paused check reads the status after the sync,
            // so a pause during the sync also skips it.
            if (!currentLocker.IsCloudLocker() || !_keyChainManager.IsKeyChainSecretSet()
                                               || currentLocker.SyncStatus == LockerStatus.NLLockerStatus_Paused)
            {
                return result;
            }

            RalveRiaCloudContentsResult metadataResult = await _lockerContentsHandler.GetLockerContent(currentLocker);

            // A failed metadata fetch is not an error here: the sync result is returned unchanged.
            if (metadataResult.Success)
            {
                result = ApplyMetadataToCloudSyncResult(result, metadataResult);
            }

            return result;
        }

        private LockerStatus GetLockerStatus(Guid lockerId, RalveRiaSyncResult result)
        {
            // An empty result, or one with no entries of type File (for example only folders),
            // gets its status from the OffloadNewFiles setting. A result of two folders with
            // offload on yields Offloaded, and with offload off yields Uptodate.
            if (result.Files.Length == 0 || result.Files.All(x => x.Type != RalveRiaFileInfoType.File))
            {
                bool offload = _userSettingsManager.GetLockerSettings(lockerId).OffloadNewFiles;
                if (!offload)
                {
                    return LockerStatus.NLLockerStatus_Uptodate;
                }

                return LockerStatus.NLLockerStatus_Offloaded;
            }

            return _statusConvertHelper.GetLockerStatus(result);
        }

        private static RalveRiaSyncResult ApplyMetadataToCloudSyncResult(RalveRiaSyncResult syncResult,
            RalveRiaCloudContentsResult metadataResult)
        {
            // The metadata list is the base, so the output holds exactly the metadata entries in
            // metadata order. A synced entry with the same path, compared case-insensitively,
            // takes the metadata's FileStatus and SyncStatus and replaces that entry. With sync
            // entries a.txt and b.txt and metadata entries A.TXT and c.txt, the output is the
            // updated a.txt object followed by c.txt, and b.txt is dropped.
            var files = metadataResult.Files.ToList();

            for (int i = 0; i < files.Count; i++)
            {
                // This is a linear search per metadata entry, and if several synced entries share
                // a path, only the first is updated.
                RalveRiaFileInfo file = syncResult.Files.FirstOrDefault(f => f.Path.EqualsIgnoringCase(files[i].Path));

                if (file != null)
                {
                    file.FileStatus = files[i].FileStatus;
                    file.SyncStatus = files[i].SyncStatus;
                    files[i] = file;
                }
            }

            // Only these four properties are carried into the new result.
            return new RalveRiaSyncResult
            {
                Success = syncResult.Success,
                Error = syncResult.Error,
                AlternativeName = syncResult.AlternativeName,
                Files = files.ToArray()
            };
        }

        /// <summary>
        /// Sets the locker status that the result adds up to (an error when the sync failed), hands
        /// the synced files on to the file index and reports the result to the app.
        /// </summary>
        private void BroadcastSyncOperationResult(Locker currentLocker, RalveRiaSyncResult syncResult)
        {
            LockerStatus status = syncResult.Success
                ? GetLockerStatus(currentLocker.LockerId, syncResult)
                : LockerStatus.Error;
            _trayLockerManager.UpdateLockerSyncStatus(currentLocker.LockerId, status);

            if (syncResult.Success)
            {
                // Publish is not awaited, so this method returns without waiting for the handlers
                // to finish.
                _mediator.Publish(new LockerContentsAvailable(currentLocker, syncResult.Files));
            }

            // The gRPC service receives the result whether it succeeded or failed.
            _clientCloudGrpcService.UpdateLockerSyncStatus(currentLocker.LockerId, syncResult);
        }

        private void OnFilesBatchSyncCompleted(object sender, EventArgs e)
        {
            _mediator.Publish(new CloudQuotaUpdateRequired());
        }

        /// <summary>
        /// The returned result carries only the message in Error.Details and has Success false, so
        /// HandleResult turns it into an Error locker status.
        /// </summary>
        protected static RalveRiaSyncResult MakeSyncFailedResult(string error)
        {
            return new RalveRiaSyncResult()
            {
                Success = false,
                Error = new RalveRiaError()
                {
                    Details = error
                }
            };
        }
    }
}
