/*
 * An explorer container screen for a migration locker that has the V2 crypto version; paste is
 * always disabled. IsV1MigrationInProgress mirrors whether the migration manager reports a locker
 * download in progress. It is read on activation and again after each
 * SingleLockerDownloadFinishedMessage. UpdateLockers sends the after-fail event and then starts
 * the V2 migration again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Topics.LockerMigration;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.MigrationUI.Messages;
using EvriLix.MigrationUI.Services;
using EvriLix.UIControls.Interfaces;
using ILockerMigrationManager = EvriLix.MigrationUI.Services.ILockerMigrationManager;

namespace EvriLix.MigrationUI.ViewModels
{
    public class V2LockerExplorerViewModel : Screen, IFileExplorerContainer, IHandle<SingleLockerDownloadFinishedMessage>
    {
        private readonly ILockerMigrationManager _lockerMigrationManager;
        private readonly ILockerManager _lockerManager;
        private readonly ILockerMigrationStarter _lockerMigrationStarter;
        private readonly ILockerMigrationEventsService _lockerMigrationEventsService;
        
        private bool _isV1MigrationInProgress;

        public bool IsV1MigrationInProgress
        {
            get => _isV1MigrationInProgress;
            set => Set(ref _isV1MigrationInProgress, value);
        }

        public bool IsPasteEnabled => false;

        public V2LockerExplorerViewModel(
            ILockerMigrationManager lockerMigrationManager,
            ILockerManager lockerManager,
            ILockerMigrationStarter lockerMigrationStarter,
            ILockerMigrationEventsService lockerMigrationEventsService)
        {
            _lockerMigrationManager = lockerMigrationManager;
            _lockerManager = lockerManager;
            _lockerMigrationStarter = lockerMigrationStarter;
            _lockerMigrationEventsService = lockerMigrationEventsService;
        }

        public void UpdateLockers()
        {
            // The after-fail event is sent before the migration restarts.
            _lockerMigrationEventsService.UpdateLockersAfterFail();
            _lockerMigrationStarter.StartV2Migration();
        }

        public void RefreshContainer()
        {
            // Method intentionally left empty.
        }

        public Task AfterActivate()
        {
            return Task.CompletedTask;
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Read on activation so the flag matches the manager when the screen appears, not only
            // after the next finish message.
            IsV1MigrationInProgress = _lockerMigrationManager.IsLockerDownloadInProgress();
            return base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// The decision depends only on lockerId. For example, an unknown id gives false, and a
        /// migration locker with the V1 version also gives false.
        /// </summary>
        public bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot)
        {
            var locker = _lockerManager.FindLocker(lockerId);

            // An unknown locker is rejected before the migration manager is asked.
            if (locker is null)
            {
                return false;
            }

            return _lockerMigrationManager.IsMigrationLocker(lockerId)
                && locker.CloudCryptoVersion == MigrationConstants.V2_LOCKER_VERSION;
        }

        public Task HandleAsync(SingleLockerDownloadFinishedMessage message, CancellationToken cancellationToken)
        {
            // The state is queried again rather than set to false, because another download may
            // still be running.
            IsV1MigrationInProgress = _lockerMigrationManager.IsLockerDownloadInProgress();
            return Task.CompletedTask;
        }
    }
}
