/*
 * Runs a cloud sync, or a revert of read-only files followed by a sync, for a single cloud locker,
 * each wrapped in a mount and unmount pair. Both public methods look the locker up in the tray
 * manager and mount it through TryMountLocker. They then do their work through the base class's
 * SyncLocker, with the read-only handler used first for revert. The unmount sits in a finally
 * block, so it runs whether the work succeeds or throws. A failed mount or a thrown exception sets
 * the locker's status to LockError, is logged, and ends in a failed result from
 * MakeSyncFailedResult; exceptions are also reported.
 */
using Autofac;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Helpers.Abstract;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Services;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Cloud.Queue.Commands.Abstract;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.Sync;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Contracts.KeyChain;
using ralveria_bridge;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Analytics;
using EvriLix.Analytics.Constants;
using EvriLix.Cloud.RalveRia.Data.Converters;
using EvriLix.Core.Models;
using EvriLix.Data.Extensions;
using EvriLix.Data.Tray;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.Queue.Commands
{
    internal class LockerSyncCommandHandler : SyncCommandHandlerBase, ILockerSyncCommandHandler
    {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly ICloudOperationMounterService _cloudOperationMounterService;
        private readonly IConnectivityService _connectivityService;
        private readonly IReadOnlyLockerHandler _readOnlyLockerHandler;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public LockerSyncCommandHandler(
            IStatusUpdateCloudService statusUpdateCloudService,
            ITrayLockerManager trayLockerManager,
            ICloudOperationMounterService cloudOperationMounterService,
            IKeyChainManager keyChainManager,
            IConnectivityService connectivityService,
            ISyncEventsService syncEventsService,
            IClientCloudGrpcService clientCloudGrpcService,
            IMelranexLogger logger,
            ISyncLockerHandler syncLockerHandler,
            IReadOnlyLockerHandler readOnlyLockerHandler,
            ILockerContentsHandler lockerContentsHandler,
            IRalveRiaDataConverter ralveRiaDataConverter,
            MediatR.IMediator mediator,
            IUserSettingsManager userSettingsManager,
            INLCoreErrorHelper ralveRiaErrorHelper,
            IStatusConvertHelper statusConvertHelper,
            INLCoreErrorReporter ralveRiaErrorReporter) : base(statusUpdateCloudService,
            trayLockerManager,
            syncEventsService,
            keyChainManager,
            clientCloudGrpcService,
            syncLockerHandler,
            lockerContentsHandler,
            ralveRiaDataConverter,
            ralveRiaErrorHelper,
            mediator,
            userSettingsManager,
            statusConvertHelper)
        {
            _trayLockerManager = trayLockerManager;
            _cloudOperationMounterService = cloudOperationMounterService;
            _connectivityService = connectivityService;
            _logger = logger;
            _readOnlyLockerHandler = readOnlyLockerHandler;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        /// <summary>
        /// Steps run in this order: find the locker, mount, sync, then unmount. A locker that is
        /// missing or is not a cloud locker fails without touching its status. A failed mount marks
        /// the locker LockError and returns before the try, so there is nothing to unmount.
        /// </summary>
        public async Task<RalveRiaSyncResult> SyncLockerContents(Guid lockerId)
        {
            Locker? currentLocker = _trayLockerManager.FindLocker(lockerId);
            if (currentLocker == null || !currentLocker.IsCloudLocker())
            {
                _logger.Warning($"Sync command requested for `{lockerId}`, but locker was not found.");
                return MakeSyncFailedResult("No locker found.");
            }

            CloudOperationMountResponse? mountResult = await TryMountLocker(currentLocker);
            if (mountResult == null)
            {
                _logger.Warning($"Unable to mount locker `{lockerId}`for sync.");
                _trayLockerManager.UpdateLockerSyncStatus(lockerId, LockerStatus.LockError);
                return MakeSyncFailedResult("Unable to mount locker.");
            }

            try
            {
                // On success the sync result is returned from inside the try, but the finally
                // block still unmounts before the caller receives it.
                return await SyncLocker(currentLocker);
            }
            catch (RalveRiaGeneralException e)
            {
                _trayLockerManager.UpdateLockerSyncStatus(lockerId, LockerStatus.LockError);
                _logger.Error($"Unable to sync locker `{lockerId}`.", e);
                _ralveRiaErrorReporter.ReportError(e);
            }
            catch (Exception e)
            {
                _trayLockerManager.UpdateLockerSyncStatus(lockerId, LockerStatus.LockError);
                _logger.Error($"Unable to sync locker `{lockerId}`.", e);
                _ralveRiaErrorReporter.ReportError(e);
            }
            finally
            {
                await TryUnmountLocker(mountResult);
            }

            // Reached only when one of the catches ran. The exception details go to the log and
            // the reporter, not into this result.
            return MakeSyncFailedResult("Error while syncing.");
        }

        /// <summary>
        /// Reverts the given files through the read-only handler and then re-syncs. Unlike
        /// SyncLockerContents, it checks connectivity before mounting. On a failed check it returns
        /// "No connection." without mounting and without changing the locker's status.
        /// </summary>
        public async Task<RalveRiaSyncResult> RevertReadOnlyLockerContents(Guid lockerId, RalveRiaFileInfo[] files)
        {
            Locker? currentLocker = _trayLockerManager.FindLocker(lockerId);
            if (currentLocker == null || !currentLocker.IsCloudLocker())
            {
                _logger.Warning($"Revert read-only files command requested for `{lockerId}`, but locker was not found.");
                return MakeSyncFailedResult("No locker found.");
            }

            if (!await _connectivityService.CheckConnection(true))
            {
                _logger.Warning("Unable to revert files: connection error.");
                return MakeSyncFailedResult("No connection.");
            }

            // The mount comes after the connectivity check, so a missing connection never leaves a
            // mount behind.
            CloudOperationMountResponse? mountResult = await TryMountLocker(currentLocker);
            if (mountResult == null)
            {
                _logger.Warning($"Unable to mount locker `{lockerId}`for file revert operation.");
                _trayLockerManager.UpdateLockerSyncStatus(lockerId, LockerStatus.LockError);
                return MakeSyncFailedResult("Unable to mount locker.");
            }

            try
            {
                // Only the file paths are passed to the revert handler. The other RalveRiaFileInfo
                // fields are not used here.
                RalveRiaResult result = await _readOnlyLockerHandler.ForceRevertFiles(currentLocker, files.SelectToArray(f => f.Path));
                // A successful revert is followed by a full sync under the same mount. A failed
                // revert skips the sync. Its result is wrapped in a sync result named by
                // LockerContainerPath.GetUnextendedName of the locker path, passed to
                // HandleResult, and returned.
                if (result.Success)
                {
                    return await SyncLocker(currentLocker);
                }
                RalveRiaSyncResult syncResult = new(result, LockerContainerPath.GetUnextendedName(currentLocker.Path));
                await HandleResult(currentLocker, syncResult);
                return syncResult;
            }
            catch (RalveRiaGeneralException e)
            {
                _trayLockerManager.UpdateLockerSyncStatus(lockerId, LockerStatus.LockError);
                _logger.Error($"Unable to revert files for locker `{lockerId}`.", e);
                _ralveRiaErrorReporter.ReportError(e);
            }
            catch (Exception e)
            {
                _trayLockerManager.UpdateLockerSyncStatus(lockerId, LockerStatus.LockError);
                _logger.Error($"Unable to revert files for locker `{lockerId}`.", e);
                _ralveRiaErrorReporter.ReportError(e);
            }
            finally
            {
                // Runs whether the revert and sync succeed, fail or throw, so the locker never
                // stays mounted after this method returns.
                await TryUnmountLocker(mountResult);
            }

            return MakeSyncFailedResult("Error while reverting files.");
        }

        /// <summary>
        /// Returns the mount response only when the mount succeeded and the mounted locker reports
        /// CanStartCloudSync. A successful mount that cannot start sync is unmounted again here.
        /// Every other outcome, including an exception, yields null, which callers treat as a mount
        /// failure.
        /// </summary>
        private async Task<CloudOperationMountResponse?> TryMountLocker(Locker currentLocker)
        {
            try
            {
                Result<CloudOperationMountResponse> mountResult = await _cloudOperationMounterService.MountForCloudSync(currentLocker);
                // Comparing the null-conditional chain with true treats a null Value or a null
                // Locker as not ready.
                if (mountResult.Success && mountResult.Value?.Locker?.CanStartCloudSync() == true)
                {
                    return mountResult.Value;
                }
                // Only a successful mount with a response has an operation id to unmount.
                if (mountResult.Success && mountResult.Value != null)
                {
                    await TryUnmountLocker(mountResult.Value);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error while unmounting locker after sync operation.", e);
            }

            return null;
        }

        /// <summary>
        /// Unmounts by the operation id from the mount response. Errors are logged and swallowed,
        /// so a failed unmount in a finally block never replaces the caller's result or exception.
        /// </summary>
        private async Task TryUnmountLocker(CloudOperationMountResponse mountResult)
        {
            try
            {
                await _cloudOperationMounterService.UnmountCloud(mountResult.Operation.Id);
            }
            catch (Exception e)
            {
                _logger.Error("Error while unmounting locker after sync operation.", e);
            }
        }
    }
}
