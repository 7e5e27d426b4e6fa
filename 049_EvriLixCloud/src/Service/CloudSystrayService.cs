using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Enums;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Contracts;
using EvriLix.Data.Events;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.Service
{
    /// <summary>
    /// The tray's cloud service: shows cloud errors in the app, turns file system changes in a
    /// mounted cloud locker into a sync, runs the queued legacy locker events and stops the core.
    /// </summary>
    public class CloudSystrayService : ICloudService, ICloudRunService
    {
        private readonly IMessageGrpcService _messageGrpcService;
        private readonly IMediator _mediator;
        private readonly ILockerMigrationCloudService _lockerMigrationCloudService;
        private readonly INLCoreInitializer _coreInitializer;
        private readonly ITaskManager _taskManager;
        private readonly IMelranexLogger _logger;

        public event EventHandler<bool> LegacyLockerSyncCompleted;

        public CloudSystrayService(
            IMessageGrpcService messageGrpcService,
            IMediator mediator,
            ILockerMigrationCloudService lockerMigrationCloudService,
            INLCoreInitializer coreInitializer,
            ITaskManager taskManager,
            IMelranexLogger logger)
        {
            _messageGrpcService = messageGrpcService;
            _mediator = mediator;
            _lockerMigrationCloudService = lockerMigrationCloudService;
            _coreInitializer = coreInitializer;
            _taskManager = taskManager;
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

        public async Task Run(EventEnum type, Locker locker, Action<Result<Locker>> callback,
            IEnumerable<SimplifiedNLCloudFile> files)
        {
            Result result = type == EventEnum.MigrateLegacyLocker
                ? await MigrateLegacyLocker(locker)
                : Result.Fail($"No cloud run for the event `{type}`");

            if (!result.Success)
            {
                _logger.Warning($"Cloud event `{type}` failed: {result.Error}");
            }

            callback?.Invoke(result.Success ? Result.Ok(locker) : Result.Fail<Locker>(result));
        }

        private async Task<Result> MigrateLegacyLocker(Locker locker)
        {
            var result = await _lockerMigrationCloudService.MigrateLegacyLocker(locker);
            LegacyLockerSyncCompleted?.Invoke(this, result.Success);
            return result;
        }
    }
}
