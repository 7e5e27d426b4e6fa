/*
 * Makes a cloud locker available locally. DownloadLocker checks, in order, internet availability,
 * path length limits and the locker's container keys, and any failed check returns a failed
 * Result. If the local container already looks initialized, it only requests a sync. Otherwise it
 * first runs the locker service's restore delegate with the keys. Requesting a sync marks the
 * locker inaccessible in the tray and publishes LockerSyncRequired, and exceptions are logged and
 * turned into a generic failure.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Cloud.Contracts;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using MediatR;

namespace EvriLix.Cloud.Service {
    public class LockerDownloadCloudService : ILockerDownloadCloudService {
        /// <summary>
        /// Suffix for an empty locker folder that is moved aside, so a folder at path "X" becomes
        /// "X.renamed".
        /// </summary>
        const string RENAMED_EMPTY_LOCKER_CONTAINER_EXTENSION = "renamed";
        const string LOCKER_CONFIG_FILE_NAME = "_locker.config";

        readonly ILockerService _lockerService;
        readonly IConnectivityClient _connectivityClient;
        readonly IErrorMessageService _errorMessageService;
        readonly IItemKeyService _itemKeyService;
        readonly ITrayLockerManager _trayLockerManager;
        readonly IMelranexLogger _logger;
        readonly IMediator _mediator;

        public LockerDownloadCloudService(ILockerService lockerService, IConnectivityClient connectivityClient,
            IErrorMessageService errorMessageService, IItemKeyService itemKeyService,
            ITrayLockerManager trayLockerManager, IMediator mediator, IMelranexLogger logger) {
            _lockerService = lockerService;
            _connectivityClient = connectivityClient;
            _errorMessageService = errorMessageService;
            _itemKeyService = itemKeyService;
            _trayLockerManager = trayLockerManager;
            _mediator = mediator;
            _logger = logger;
        }

        public async Task<Result> DownloadLocker(Locker locker) {
            try {
                var internetConnectionAvailable = await _connectivityClient.IsInternetConnectionAvailable(false);
                if (!internetConnectionAvailable) {
                    _errorMessageService.ShowWarningMessage(Strings.CloudAppService_MakeLocalNoInternet_Error,
                        Strings.EvriLixTitle);
                    return Result.Fail(Strings.CloudAppService_MakeLocalFail_Error);
                }

                // Both the full path and the volume path derived from the name must fit their
                // limits. An over-long name publishes InvalidLockerNameLengthFound instead of
                // showing a warning here.
                if (!locker.Path.LockerPathLengthValid() ||
                    !locker.GetNameFromPath().LockerVolumesPathLengthValid()) {
                    await _mediator.Publish(new InvalidLockerNameLengthFound(locker.GetNameFromPath()));
                    return Result.Fail(Strings.CloudAppService_MakeLocalFail_Error);
                }

                var keyResult = await _itemKeyService.GetItem<ItemContainerKeys>(locker.LockerId);

                // A null result, a failed result and a missing value are all reported as a missing
                // key.
                if (keyResult?.Success != true || keyResult.Value == null) {
                    return Result.Fail(Strings.CloudAppService_MakeLocalKeyNotFound_Error);
                }

                // This check may rename the locker folder as a side effect, so it runs only after
                // all validation has passed.
                if (!LockerContainerNeedsInitialization(locker)) {
                    await InitLockerSync(locker);
                    return Result.Ok();
                }

                // RestoreLocker is a delegate property that can be unset, and in that case the
                // failure carries an empty message.
                if (_lockerService.RestoreLocker == null) {
                    _logger.Error("Restore function is not initialized, exiting.");
                    return Result.Fail(string.Empty);
                }

                var restoreResult = await _lockerService.RestoreLocker(locker, keyResult.Value);
                if (!restoreResult.Success) {
                    // The restore result and its message go back unchanged, and no sync is
                    // requested.
                    return restoreResult;
                }

                await InitLockerSync(locker);
                return Result.Ok();
            } catch (Exception exception) {
                _logger.Error("Failed to download the locker.", exception);
                return Result.Fail(Strings.CloudAppService_MakeLocal_Error);
            }
        }

        /// <summary>
        /// Accessibility is switched off before the sync request is published, and the publish task
        /// is returned for the caller to await.
        /// </summary>
        Task InitLockerSync(Locker locker) {
            _trayLockerManager.UpdateLockerAccessibility(locker.LockerId, false);
            return _mediator.Publish(new LockerSyncRequired(locker.LockerId));
        }

        bool LockerContainerNeedsInitialization(Locker locker) {
            if (!IO.DirectoryExists(locker.Path)) {
                return true;
            }

            // If encrypted path does not exist then it's potentially fresh downloaded locker that is not initialized
            var containerPath = locker.EncryptedPath();
            var configPath = IO.PathCombine(containerPath, LOCKER_CONFIG_FILE_NAME);
            // If only one of the container directory or the config file exists, the locker counts
            // as initialized and is left in place.
            if (!IO.DirectoryExists(containerPath) && !IO.FileExists(configPath)) {
                // Rename empty folder because sync won't run if both directories are empty
                IO.MoveDirectory(locker.Path, $"{locker.Path}.{RENAMED_EMPTY_LOCKER_CONTAINER_EXTENSION}");
                return true;
            }

            return false;
        }
    }
}
