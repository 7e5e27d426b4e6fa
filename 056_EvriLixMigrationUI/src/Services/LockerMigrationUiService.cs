/*
 * Receives migration events through gRPC and turns each one into a call on the shared migration
 * manager, which records the state and publishes the matching UI message. Opening the migration
 * window first resets the manager with the lockers to migrate, then shows the intro for the given
 * migration type. Per-locker progress skips the manager and goes straight to the event aggregator.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Migration;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.MigrationUI.Messages;
using EvriLix.MigrationUI.ViewModels;

namespace EvriLix.MigrationUI.Services
{
    public class LockerMigrationUiService :
        IGrpcService<ILockerMigrationUiService>,
        IGrpcServiceBuilder,
        ILockerMigrationUiService
    {
        private readonly IMigrationIntroViewModel _migrationIntroViewModel;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerMigrationManager _lockerMigrationManager;

        public LockerMigrationUiService(
            IMigrationIntroViewModel migrationIntroViewModel,
            IEventAggregator eventAggregator,
            ILockerMigrationManager lockerMigrationManager)
        {
            this._migrationIntroViewModel = migrationIntroViewModel;
            this._eventAggregator = eventAggregator;
            this._lockerMigrationManager = lockerMigrationManager;
        }

        /// <summary>
        /// Reset is awaited before Show, so the new set and its LockersToMigrateDetectedMessage are
        /// in place before the intro appears; if Reset throws, the intro is not shown.
        /// </summary>
        public async Task ShowMigrationWindow(Locker[] lockersToMigrate, LockersMigrationType lockersMigrationType)
        {
            await this._lockerMigrationManager.Reset(lockersToMigrate);
            await this._migrationIntroViewModel.Show(lockersMigrationType);
        }

        public async Task HandleMigrationStarted()
        {
            await this._lockerMigrationManager.MigrationStarted();
        }

        public async Task HandleMigrationFinished(bool success)
        {
            await this._lockerMigrationManager.MigrationFinished(success);
        }

        public async Task HandleSingleLockerMigrationStarted(Guid lockerId)
        {
            await this._lockerMigrationManager.MigrationStartedForLocker(lockerId);
        }

        public async Task HandleSingleLockerMigrationFinished(Guid lockerId)
        {
            await this._lockerMigrationManager.MigrationFinishedForLocker(lockerId);
        }

        public async Task HandleSingleLockerDownloadStarted(Guid lockerId)
        {
            await this._lockerMigrationManager.DownloadStartedForLocker(lockerId);
        }

        public async Task HandleSingleLockerDownloadFinished(Guid lockerId, bool success)
        {
            await this._lockerMigrationManager.DownloadFinishedForLocker(lockerId, success);
        }

        /// <summary>
        /// Progress is not stored anywhere. The int is widened to the message's double, so 42
        /// arrives as 42.0, and the returned task is the publish itself.
        /// </summary>
        public Task UpdateSingleLockerMigrationProgress(Guid lockerId, int progress)
        {
            return this._eventAggregator.PublishOnUIThreadAsync(new SingleLockerMigrationProgressChangedMessage()
            {
                LockerId = lockerId,
                Progress = progress
            });
        }
    }
}
