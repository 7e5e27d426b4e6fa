/*
 * Sets a locker's files to the Pinned pin state, turns off the locker's OffloadNewFiles setting,
 * and then re-syncs the locker. OnloadFiles requires the locker to be known to the tray manager
 * and already mounted; it never mounts the locker itself. An empty file list means every file
 * returned by the locker's contents, fetched through GetAllLockerFiles. When the locker has no
 * files, the method only syncs. Otherwise the files are marked Downloading before the pin change,
 * and a failed pin change returns its own result without syncing or touching settings. Exceptions
 * mark the locker LockError, are logged and reported, and end in a generic failure result.
 */
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Helpers.Abstract;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Services;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Cloud.Queue.Commands.Abstract;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.Sync;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Extensions;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Contracts.KeyChain;
using ralveria_bridge;
using System;
using System.Threading.Tasks;
using EvriLix.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.Queue.Commands
{
    internal class OnloadFilesCommandHandler : SyncCommandHandlerBase, IOnloadFilesCommandHandler
    {
        private readonly IStatusUpdateCloudService _statusUpdateCloudService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly ILockerMountInfoService _lockerMountInfoService;
        private readonly IFilePinStateHandler _filePinStateHandler;
        private readonly ILockerContentsHandler _lockerContentsHandler;
        private readonly IMelranexLogger _logger;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public OnloadFilesCommandHandler(
            IStatusUpdateCloudService statusUpdateCloudService,
            ITrayLockerManager trayLockerManager,
            IKeyChainManager keyChainManager,
            ISyncEventsService syncEventsService,
            IClientCloudGrpcService clientCloudGrpcService,
            ILockerMountInfoService lockerMountInfoService,
            ISyncLockerHandler syncLockerHandler,
            IFilePinStateHandler filePinStateHandler,
            ILockerContentsHandler lockerContentsHandler,
            IUserSettingsManager userSettingsManager,
            IRalveRiaDataConverter ralveRiaDataConverter,
            IStatusConvertHelper statusConvertHelper,
            IMelranexLogger logger,
            MediatR.IMediator mediator,
            INLCoreErrorHelper ralveRiaErrorHelper,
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
            _userSettingsManager = userSettingsManager;
            _statusUpdateCloudService = statusUpdateCloudService;
            _trayLockerManager = trayLockerManager;
            _lockerMountInfoService = lockerMountInfoService;
            _lockerContentsHandler = lockerContentsHandler;
            _filePinStateHandler = filePinStateHandler;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        public async Task<RalveRiaSyncResult> OnloadFiles(Guid lockerId, RalveRiaFileInfo[] files)
        {
            Locker? locker = _trayLockerManager.FindLocker(lockerId);

            if (locker == null)
            {
                _logger.Warning($"Onload files command requested for `{lockerId}`, but locker was not found.");
                return MakeSyncFailedResult("No locker found.");
            }

            // Mount state is looked up by locker path and the out value is discarded. An unmounted
            // locker fails here without changing its status and without logging.
            if (!_lockerMountInfoService.IsMounted(locker.Path, out _))
            {
                return MakeSyncFailedResult("Unable to onload locker's files: locker is not mounted.");
            }

            try
            {
                // An empty array means "all files". Unlike the offload path, there is no status
                // filter, so files that are already downloaded are included too.
                if (files.Length == 0)
                {
                    files = await GetAllLockerFiles(locker);
                }

                // An array that is still empty means either the locker has no files or the
                // contents lookup failed, because GetAllLockerFiles returns an empty array on
                // failure. Both cases just run a sync.
                if (files.Length == 0)
                {
                    return await SyncLocker(locker);
                }

                // Statuses are set to Downloading before the pin change and are not reset here if
                // the pin change fails.
                await _statusUpdateCloudService.UpdateStatuses(files, locker, FileStatus.Downloading);
                RalveRiaResult result = await _filePinStateHandler.SetFilesPinState(locker, files, MelranexPinState.Pinned);

                if (!result.Success)
                {
                    // A failed pin change returns the handler's result unchanged, without a sync,
                    // without changing settings and without marking the locker LockError.
                    return new RalveRiaSyncResult(result);
                }

                // Runs only after a successful pin change and before the sync. A failed pin change
                // or an exception before this point leaves the setting as it was.
                _userSettingsManager.SetLockerSettings(lockerId, new()
                {
                    OffloadNewFiles = false
                }, true);

                return await SyncLocker(locker);
            }
            catch (RalveRiaGeneralException e)
            {
                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.LockError);
                _logger.Error($"Unable to onload files for locker `{lockerId}`.", e);
                _ralveRiaErrorReporter.ReportError(e);
            }
            catch (Exception e)
            {
                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.LockError);
                _logger.Error($"Unable to onload files for locker `{lockerId}`.", e);
                _ralveRiaErrorReporter.ReportError(e);
            }

            return MakeSyncFailedResult("Error while onloading files.");
        }

        /// <summary>
        /// Returns every file from the icon-free contents call, passed through Copy. A failed
        /// contents call yields an empty array rather than an error.
        /// </summary>
        private async Task<RalveRiaFileInfo[]> GetAllLockerFiles(Locker locker)
        {
            RalveRiaCloudContentsResult result = await _lockerContentsHandler.GetLockerContentWithoutIcons(locker);
            return result.Success
                ? result.Files.Copy()
                : Array.Empty<RalveRiaFileInfo>();
        }
    }
}
