/*
 * Sets a locker's files to the Online pin state and then re-syncs the locker. OffloadFiles
 * requires the locker to be known to the tray manager and already mounted; it never mounts the
 * locker itself. An empty file list means every file in the locker whose status is not Offloaded,
 * fetched through GetAllNonOffloadedFiles. When nothing remains, the method only syncs. Otherwise
 * the files are marked Offloading before the pin change, and a failed pin change returns its own
 * result without syncing. Exceptions mark the locker LockError, are logged and reported, and end
 * in a generic failure result.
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
using EvriLix.Core.Topics.Sync;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Extensions;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Contracts.KeyChain;
using ralveria_bridge;
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.Queue.Commands
{
    internal class OffloadFilesCommandHandler : SyncCommandHandlerBase, IOffloadFilesCommandHandler
    {
        private readonly IStatusUpdateCloudService _statusUpdateCloudService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly ILockerMountInfoService _lockerMountInfoService;
        private readonly IFilePinStateHandler _filePinStateHandler;
        private readonly ILockerContentsHandler _lockerContentsHandler;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public OffloadFilesCommandHandler(
            IStatusUpdateCloudService statusUpdateCloudService,
            ITrayLockerManager trayLockerManager,
            IKeyChainManager keyChainManager,
            ISyncEventsService syncEventsService,
            IClientCloudGrpcService clientCloudGrpcService,
            ILockerMountInfoService lockerMountInfoService,
            ISyncLockerHandler syncLockerHandler,
            IFilePinStateHandler filePinStateHandler,
            ILockerContentsHandler lockerContentsHandler,
            IRalveRiaDataConverter ralveRiaDataConverter,
            IMelranexLogger logger,
            MediatR.IMediator mediator,
            IUserSettingsManager userSettingsManager,
            IStatusConvertHelper statusConvertHelper,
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
            _statusUpdateCloudService = statusUpdateCloudService;
            _trayLockerManager = trayLockerManager;
            _lockerMountInfoService = lockerMountInfoService;
            _lockerContentsHandler = lockerContentsHandler;
            _filePinStateHandler = filePinStateHandler;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        public async Task<RalveRiaSyncResult> OffloadFiles(Guid lockerId, RalveRiaFileInfo[] files)
        {
            Locker? locker = _trayLockerManager.FindLocker(lockerId);

            if (locker == null)
            {
                _logger.Warning($"Offload files command requested for `{lockerId}`, but locker was not found.");
                return MakeSyncFailedResult("No locker found.");
            }

            // Mount state is looked up by locker path and the out value is discarded. An unmounted
            // locker fails here without changing its status and without logging.
            if (!_lockerMountInfoService.IsMounted(locker.Path, out _))
            {
                return MakeSyncFailedResult("Unable to offload locker's files: locker is not mounted.");
            }

            try
            {
                // An empty array means "all files". For example, a locker with files A
                // (Offloaded), B and C becomes [B, C].
                if (files.Length == 0)
                {
                    files = await GetAllNonOffloadedFiles(locker);
                }

                // An array that is still empty means either nothing is left to offload or the
                // contents lookup failed, because GetAllNonOffloadedFiles returns an empty array
                // on failure. Both cases just run a sync.
                if (files.Length == 0)
                {
                    return await SyncLocker(locker);
                }

                // Statuses are set to Offloading before the pin change and are not reset here if
                // the pin change fails.
                await _statusUpdateCloudService.UpdateStatuses(files, locker, FileStatus.Offloading);
                RalveRiaResult result = await _filePinStateHandler.SetFilesPinState(locker, files, MelranexPinState.Online);

                if (!result.Success)
                {
                    // A failed pin change returns the handler's result unchanged, without a sync
                    // and without marking the locker LockError.
                    return new RalveRiaSyncResult(result);
                }

                // The sync runs only after the pin change has succeeded.
                return await SyncLocker(locker);
            }
            catch (RalveRiaGeneralException e)
            {
                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.LockError);
                _logger.Error($"Unable to offload files for locker `{lockerId}`.", e);
                _ralveRiaErrorReporter.ReportError(e);
            }
            catch (Exception e)
            {
                _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.LockError);
                _logger.Error($"Unable to offload files for locker `{lockerId}`.", e);
                _ralveRiaErrorReporter.ReportError(e);
            }

            return MakeSyncFailedResult("Error while offloading files.");
        }

        /// <summary>
        /// Filters on each file's FileStatus from the icon-free contents call. A failed contents
        /// call yields an empty array rather than an error, which OffloadFiles then treats as
        /// nothing to offload.
        /// </summary>
        private async Task<RalveRiaFileInfo[]> GetAllNonOffloadedFiles(Locker locker)
        {
            RalveRiaCloudContentsResult result = await _lockerContentsHandler.GetLockerContentWithoutIcons(locker);
            return result.Success
                ? result.Files.Where(f => f.FileStatus != FileStatus.Offloaded).ToArray()
                : Array.Empty<RalveRiaFileInfo>();
        }
    }
}
