/*
 * File explorer container for V1 lockers in the migration set, offering to delete the locker or
 * download its files to a folder. ShouldBeActivated picks it only for a locker that is found, is a
 * migration locker and has the V1 crypto version. DownloadFiles starts the V1 migration of the
 * current locker into a folder the user chooses. IsV1MigrationInProgress mirrors the manager's
 * download flag and is refreshed on activation and on every download start or finish message.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Functional;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.MigrationUI.Messages;
using EvriLix.MigrationUI.Services;
using EvriLix.UIControls.Interfaces;
using ILockerMigrationManager = EvriLix.MigrationUI.Services.ILockerMigrationManager;

namespace EvriLix.MigrationUI.ViewModels {
    public class V1LockerExplorerViewModel :
        Screen,
        IHandle<SingleLockerDownloadStartedMessage>,
        IHandle<SingleLockerDownloadFinishedMessage>,
        IFileExplorerContainer {
        private readonly ILockerMigrationManager _lockerMigrationManager;
        private readonly ILockerManager _lockerManager;
        private readonly ICurrentContainer _currentContainer;
        private readonly ILockerMigrationStarter _lockerMigrationStarter;
        private readonly IFileDialogService _fileDialogService;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly EvriLix.Core.Topics.LockerMigration.ILockerMigrationEventsService _lockerMigrationEventsService;

        private bool _isV1MigrationInProgress;
        public bool IsV1MigrationInProgress {
            get => _isV1MigrationInProgress;
            set => Set(ref _isV1MigrationInProgress, value);
        }

        /// <summary>
        /// Pasting is never offered in this container.
        /// </summary>
        public bool IsPasteEnabled => false;

        public V1LockerExplorerViewModel(
            ILockerMigrationManager lockerMigrationManager,
            ILockerManager lockerManager,
            ICurrentContainer currentContainer,
            ILockerMigrationStarter lockerMigrationStarter,
            IFileDialogService fileDialogService,
            ILockerDialogService lockerDialogService,
            EvriLix.Core.Topics.LockerMigration.ILockerMigrationEventsService lockerMigrationEventsService) {
            _lockerMigrationManager = lockerMigrationManager;
            _lockerManager = lockerManager;
            _currentContainer = currentContainer;
            _lockerMigrationStarter = lockerMigrationStarter;
            _fileDialogService = fileDialogService;
            _lockerDialogService = lockerDialogService;
            _lockerMigrationEventsService = lockerMigrationEventsService;
        }

        public void DeleteLocker() {
            // The locker is taken from the current container at the time of the click.
            Locker currentLocker = _currentContainer.GetLocker();
            _lockerDialogService.OpenDeleteLockerModal(currentLocker);
        }

        public void DownloadFiles() {
            // The download event is sent before the folder dialog, so it is recorded even when the
            // user cancels.
            _lockerMigrationEventsService.DownloadV1Locker();

            Locker currentLocker = _currentContainer.GetLocker();

            Option<string> folderPath = _fileDialogService.GetFolder(Strings.ChooseFolder, null);
            // A cancelled dialog gives no value and nothing is started.
            if (!folderPath.HasValue) {
                return;
            }

            _lockerMigrationStarter.StartV1Migration(currentLocker, folderPath.Value);
        }

        /// <summary>
        /// Both container hooks do nothing here.
        /// </summary>
        public void RefreshContainer() { }

        public Task AfterActivate() {
            return Task.CompletedTask;
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken) {
            // Syncs the flag on activation as well as on download messages.
            IsV1MigrationInProgress = _lockerMigrationManager.IsLockerDownloadInProgress();
            return base.OnActivateAsync(cancellationToken);
        }

        public bool ShouldBeActivated(int filesCount, System.Guid lockerId, bool isInLockerRoot) {
            // An unknown locker id returns false before any migration check.
            Locker locker = _lockerManager.FindLocker(lockerId);

            if (locker == null) {
                return false;
            }

            // Example: a migration locker whose version equals V1_LOCKER_VERSION gets this
            // container; the same locker with another version, or one outside the migration set,
            // does not.
            return _lockerMigrationManager.IsMigrationLocker(lockerId) && locker.CloudCryptoVersion == MigrationConstants.V1_LOCKER_VERSION;
        }

        public Task HandleAsync(SingleLockerDownloadStartedMessage message, CancellationToken cancellationToken) {
            IsV1MigrationInProgress = _lockerMigrationManager.IsLockerDownloadInProgress();
            return Task.CompletedTask;
        }

        public Task HandleAsync(SingleLockerDownloadFinishedMessage message, CancellationToken cancellationToken) {
            IsV1MigrationInProgress = _lockerMigrationManager.IsLockerDownloadInProgress();
            return Task.CompletedTask;
        }
    }
}
