using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Enums;
using EvriLix.Cloud.Queue.Commands.Abstract;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Events;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.Service
{
    /// <summary>
    /// The tray's cloud service: shows cloud errors in the app, turns file system changes in a
    /// mounted cloud locker into a sync, runs the queued locker events and stops the core.
    /// </summary>
    public class CloudSystrayService : ICloudService, ICloudRunService
    {
        private readonly IMessageGrpcService _messageGrpcService;
        private readonly IMediator _mediator;
        private readonly ILockerMigrationCloudService _lockerMigrationCloudService;
        private readonly INLCoreInitializer _coreInitializer;
        private readonly ITaskManager _taskManager;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly ILockerDeleteCommandHandler _lockerDeleteCommandHandler;
        private readonly ICreateLockerHandler _createLockerHandler;
        private readonly IItemKeyService _itemKeyService;
        private readonly IMelranexLogger _logger;

        public event EventHandler<bool> LegacyLockerSyncCompleted;

        public CloudSystrayService(
            IMessageGrpcService messageGrpcService,
            IMediator mediator,
            ILockerMigrationCloudService lockerMigrationCloudService,
            INLCoreInitializer coreInitializer,
            ITaskManager taskManager,
            ITrayLockerManager trayLockerManager,
            ILockerDeleteCommandHandler lockerDeleteCommandHandler,
            ICreateLockerHandler createLockerHandler,
            IItemKeyService itemKeyService,
            IMelranexLogger logger)
        {
            _messageGrpcService = messageGrpcService;
            _mediator = mediator;
            _lockerMigrationCloudService = lockerMigrationCloudService;
            _coreInitializer = coreInitializer;
            _taskManager = taskManager;
            _trayLockerManager = trayLockerManager;
            _lockerDeleteCommandHandler = lockerDeleteCommandHandler;
            _createLockerHandler = createLockerHandler;
            _itemKeyService = itemKeyService;
            _logger = logger;
        }

        public void DoShowErrorMessage(string message)
        {
            _messageGrpcService.ShowErrorMessage(message);
        }

        /// <summary>
        /// A changed item of the locker on disk is an updated locker item: the locker is synced
        /// again, which brings its cloud metadata in step.
        /// </summary>
        public void UpdateMetadataByFilesystem(Locker locker, ILockerContainer lockerContainer, FileSystemChangeArgs args)
        {
            _mediator.Publish(new LockerItemUpdated(locker.LockerId));
        }

        /// <summary>
        /// Releases the core's instances in the background; a failure is only logged.
        /// </summary>
        public void Stop()
        {
            _taskManager.RunInBackground(async () =>
            {
                try
                {
                    await _coreInitializer.DeInitialize();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to stop the cloud core", ex);
                }
            });
        }

        public Task Run(EventEnum type, Locker locker)
        {
            return Run(type, locker, null, null);
        }

        public Task Run(EventEnum type, Locker locker, Action<Result<Locker>> callback)
        {
            return Run(type, locker, callback, null);
        }

        /// <summary>
        /// Converting a cloud locker removes its cloud copy; creating one makes the cloud copy of a
        /// local locker. The locker's status and the callback get the outcome, a thrown error too.
        /// </summary>
        public async Task Run(EventEnum type, Locker locker, Action<Result<Locker>> callback,
            IEnumerable<SimplifiedNLCloudFile> files)
        {
            Result result;
            try
            {
                result = type switch
                {
                    EventEnum.MigrateLegacyLocker => await MigrateLegacyLocker(locker),
                    EventEnum.Convert => await _lockerDeleteCommandHandler.DeleteLocker(locker),
                    EventEnum.Create => await CreateCloudLocker(locker),
                    _ => Result.Fail($"No cloud run for the event `{type}`")
                };
            }
            catch (Exception ex)
            {
                _logger.Error($"Cloud event `{type}` threw", ex);
                result = Result.Fail(ex.Message);
            }

            if (!result.Success)
            {
                _logger.Warning($"Cloud event `{type}` failed: {result.Error}");
            }

            _trayLockerManager.UpdateLockerSyncStatus(locker, result.Success ? LockerStatus.UpToDate : LockerStatus.Error);
            callback?.Invoke(result.Success ? Result.Ok(locker) : Result.Fail<Locker>(result));
        }

        private async Task<Result> CreateCloudLocker(Locker locker)
        {
            var keys = await _itemKeyService.GetItem<ItemContainerKeys>(locker.LockerId);
            if (keys?.Success != true || keys.Value == null)
            {
                return Result.Fail(Strings.FailedToCreateLocker);
            }

            var created = await _createLockerHandler.CreateCloudLocker(locker, keys.Value.Keys);
            return created.Error is null
                ? Result.Ok()
                : Result.Fail(string.Format(Strings.FailedCreateLocker, created.Error.Details));
        }

        private async Task<Result> MigrateLegacyLocker(Locker locker)
        {
            var result = await _lockerMigrationCloudService.MigrateLegacyLocker(locker);
            LegacyLockerSyncCompleted?.Invoke(this, result.Success);
            return result;
        }
    }
}
