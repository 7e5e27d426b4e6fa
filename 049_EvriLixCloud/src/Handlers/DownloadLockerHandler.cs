/*
 * Prepares a cloud locker for local use and queues its files for download. A call first needs an
 * internet connection and a locker name whose path lengths pass both checks. When the locker
 * folder is missing, it fetches the container keys, restores the locker, asks the locker service
 * to open it, and returns. A one-shot mount handler then calls DownloadLocker again with
 * hasToOffloadAll set, and that second pass queues the offload and make-local work through the
 * mediator. When the folder already exists, the first pass goes straight to queuing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Keys;
using EvriLix.Core.Models;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Languages;
using EvriLix.Data.Mutable;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Services.Cloud.Models;
using EvriLix.Data.Tray.Events;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging;
using SysIO = EvriLix.SystemBase.IO;

namespace EvriLix.Cloud.Handlers
{
    public class DownloadLockerHandler : CloudOperationHandler
    {
        /// <summary>
        /// Raised with the name taken from the locker path when either length check fails; the call
        /// then returns a failed result.
        /// </summary>
        public event EventHandler<string> InvalidLockerNameLengthFound;

        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        private readonly ILockerService _lockerService;
        private readonly IConnectivityClient _connectivityClient;
        private readonly IErrorMessageService _errorMessageService;
        private readonly INLSyncClientManager _nlSyncClientManager;
        private readonly IItemKeyService _itemKeyService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMediator _mediator;

        public DownloadLockerHandler(
            ILockerService lockerService,
            IConnectivityClient connectivityClient,
            IErrorMessageService errorMessageService,
            INLSyncClientManager nlSyncClientManager,
            IItemKeyService itemKeyService,
            IInstanceLoader instanceLoader,
            ITrayLockerManager trayLockerManager,
            IMediator mediator
        ) : base(instanceLoader)
        {
            _lockerService = lockerService;
            _connectivityClient = connectivityClient;
            _errorMessageService = errorMessageService;
            _nlSyncClientManager = nlSyncClientManager;
            _itemKeyService = itemKeyService;
            _trayLockerManager = trayLockerManager;
            _mediator = mediator;
        }

        /// <summary>
        /// Takes positional arguments: the locker, the files to make local (null means every file
        /// in the cloud metadata), and the offload-all flag.
        /// </summary>
        public override async Task<Result> Run([CanBeNull] params object[] parameters)
        {
            return await DownloadLocker(
                (Locker)parameters[0],
                (IEnumerable<SimplifiedNLCloudFile>)parameters[1],
                (bool)parameters[2]
            );
        }

        private async Task<Result> DownloadLocker(Locker locker, [CanBeNull] IEnumerable<SimplifiedNLCloudFile> files,
                                        bool hasToOffloadAll = false)
        {
            // Checked before anything else, so a missing connection shows a warning and fails
            // without touching the locker state.
            if (!await _connectivityClient.IsInternetConnectionAvailable(false))
            {
                _errorMessageService.ShowWarningMessage(Strings.CloudAppService_MakeLocalNoInternet_Error, Strings.EvriLixTitle);
                return Result.Fail(Strings.CloudAppService_MakeLocalFail_Error);
            }

            if (!locker.GetNameFromPath().LockerPathLengthValid(locker.Path) ||
                !locker.GetNameFromPath().LockerVolumesPathLengthValid())
            {
                InvalidLockerNameLengthFound?.Invoke(this, locker.GetNameFromPath());
                return Result.Fail(Strings.CloudAppService_MakeLocalFail_Error);
            }

            try
            {
                if (files == null)
                {
                    // If this metadata request fails, files stays null, so neither the offload nor
                    // the make-local step below runs and the call still returns Ok.
                    var cloudResult = await _nlSyncClientManager.GetLockerMetaData(locker);
                    if (cloudResult.Success)
                        files = cloudResult.Value.Files.Select(f => new SimplifiedNLCloudFile(f));
                }

                // Only a locker with no local folder is restored; an existing folder skips
                // straight to queuing the files.
                if (!SysIO.DirectoryExists(locker.Path))
                {
                    // The tray shows Downloading while the keys are fetched and the locker
                    // restored, and is set back to Normal only after a successful restore.
                    _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Downloading);

                    var result = await _itemKeyService.GetItem<ItemContainerKeys>(locker.LockerId);
                    if (result?.Success != true || result.Value == null)
                    {
                        return Result.Fail(Strings.CloudAppService_MakeLocalKeyNotFound_Error);
                    }

                    if (_lockerService.RestoreLocker != null)
                    {
                        var restoreResult = await _lockerService.RestoreLocker(locker, result.Value);
                        if (!restoreResult.Success)
                            return restoreResult;
                    }

                    _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Normal);

                    if (!hasToOffloadAll)
                    {
                        // This handler waits for the mount of this locker, then removes only
                        // itself. Mounts of other lockers are ignored.
                        Action<string> onMount = null;
                        // Declared as null first so the lambda can refer to itself when it
                        // unsubscribes. The repeat call passes hasToOffloadAll true, which skips
                        // this block and goes on to the offload and make-local queues.
                        onMount = (path) =>
                        {
                            if (locker.Path.EqualsIgnoringCase(path))
                            {
                                // Removes only this handler; other subscribers stay.
                                _lockerService.AfterLockerSuccessfulMount -= onMount;
                                DownloadLocker(locker: locker, files: files, hasToOffloadAll: true);
                            }
                        };
                        _lockerService.AfterLockerSuccessfulMount += onMount;

                        // Opening the locker is what leads to the mount event; Ok is returned now,
                        // before any file is queued.
                        _lockerService.ChangeLocker(new OpenLockerWithSourceRequest(locker, LockerSource.Downloading));
                        return Result.Ok();
                    }
                }

                if (hasToOffloadAll && files != null)
                {
                    // Metadata is fetched again rather than reusing files, so the offload queue
                    // gets every file the cloud currently lists, while files keeps the subset to
                    // make local. A failure here returns the metadata result as is.
                    var cloudResult = await _nlSyncClientManager.GetLockerMetaData(locker);
                    if (!cloudResult.Success)
                    {
                        return cloudResult;
                    }

                    await _mediator.Publish(new QueueOffloadFiles(locker, cloudResult.Value.Files?.Select(f => new SimplifiedNLCloudFile(f))));
                }

                if (files?.Any() == true)
                {
                    // Files are marked Downloading before the make-local request is published; an
                    // empty list skips both steps.
                    await GetHandler(typeof(UpdateStatusesHandler)).Run(files, locker, FileStatus.Downloading);
                    await _mediator.Publish(new QueueMakeLocalFiles(locker, files));
                }
            }
            catch (Exception e)
            {
                // Any exception in the try block is logged and turned into the generic make-local
                // error.
                _logger.Error("Make local failed", e);
                return Result.Fail(Strings.CloudAppService_MakeLocal_Error);
            }

            return Result.Ok();
        }
    }
}
