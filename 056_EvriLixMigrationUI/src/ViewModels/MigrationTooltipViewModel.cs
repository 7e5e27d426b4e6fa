/*
 * Backs a popup about migrating a locker. ShowPopup fills the locker version and button state,
 * then opens the view model as a popup owned by the main window. StartMigration reports the click
 * and starts the V2 migration. The popup closes itself when a migration or a locker download
 * starts. It re-reads whether the update button is enabled when a download finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Lockers;
using EvriLix.MigrationUI.Messages;
using EvriLix.MigrationUI.Services;
using EvriLix.MigrationUI.Views;
using EvriLix.SystemBase.Utils;
using LockerMigrationStartedMessage = EvriLix.MigrationUI.Messages.LockerMigrationStartedMessage;
using ILockerMigrationManager = EvriLix.MigrationUI.Services.ILockerMigrationManager;

namespace EvriLix.MigrationUI.ViewModels {
    /// <summary>
    /// Marked single-instance, so every ShowPopup call works on one shared view model and its
    /// state.
    /// </summary>
    [AppScope(Scope.ContainerScope, isMultiInstance: false, usage: AppUsing.Main)]
    public class MigrationTooltipViewModel : Screen,
        IHandle<LockerMigrationStartedMessage>,
        IHandle<SingleLockerDownloadStartedMessage>,
        IHandle<SingleLockerDownloadFinishedMessage>
    {
        private readonly ILockerMigrationStarter _lockerMigrationStarter;
        private readonly ILockerMigrationManager _lockerMigrationManager;
        private readonly EvriLix.Core.Topics.LockerMigration.ILockerMigrationEventsService _lockerMigrationEventsService;
        private readonly IWindowManager _windowManager;

        private bool _isOpen;
        public bool IsOpen {
            get => _isOpen;
            set => Set(ref _isOpen, value);
        }

        private UIElement _placementTarget;
        public UIElement PlacementTarget {
            get => _placementTarget;
            set => Set(ref _placementTarget, value);
        }

        private int _lockerVersion;
        public int LockerVersion {
            get => _lockerVersion;
            set => Set(ref _lockerVersion, value);
        }

        /// <summary>
        /// Set from the migration manager's download flag in ShowPopup and again on each download
        /// finish.
        /// </summary>
        private bool _isUpdateButtonEnabled;

        public bool IsUpdateButtonEnabled {
            get => _isUpdateButtonEnabled;
            set => Set(ref _isUpdateButtonEnabled, value);
        }

        public MigrationTooltipViewModel(
            ILockerMigrationStarter lockerMigrationStarter,
            EvriLix.Core.Topics.LockerMigration.ILockerMigrationEventsService lockerMigrationEventsService,
            IWindowManager windowManager,
            ILockerMigrationManager lockerMigrationManager)
        {
            _lockerMigrationStarter = lockerMigrationStarter;
            _lockerMigrationEventsService = lockerMigrationEventsService;
            _windowManager = windowManager;
            _lockerMigrationManager = lockerMigrationManager;
        }

        protected override void OnViewLoaded(object view)
        {
            // Hands this view model to the view so it can react to position changes, then reports
            // that the tooltip was shown.
            base.OnViewLoaded(view);
            (view as MigrationTooltipView)?.SetPositionChanged(this);
            _lockerMigrationEventsService.SendUpdateLockersToolTip();
        }

        public async Task ShowPopup(FrameworkElement placementTarget, Locker locker)
        {
            // locker must not be null, since its version is read at once.
            LockerVersion = locker.CloudCryptoVersion;
            IsUpdateButtonEnabled = !_lockerMigrationManager.IsLockerDownloadInProgress();
            // Resetting to false before opening makes the later set to true a real change, so
            // bindings see it even if the popup was already open.
            IsOpen = false;
            PlacementTarget = placementTarget;

            dynamic settings = new System.Dynamic.ExpandoObject();
            // The main window owns the popup.
            settings.Owner = System.Windows.Application.Current.MainWindow;
            await _windowManager.ShowPopupAsync(this, null, settings);
            // IsOpen becomes true only after ShowPopupAsync completes.
            IsOpen = true;
        }

        public void StartMigration()
        {
            // The click is reported before the migration starts.
            _lockerMigrationEventsService.SendUpdateLockers();
            _lockerMigrationStarter.StartV2Migration();
        }

        public async Task Close()
        {
            // Hides the popup through IsOpen first, then asks the screen to close.
            IsOpen = false;
            await TryCloseAsync();
        }

        public Task HandleAsync(LockerMigrationStartedMessage message, CancellationToken cancellationToken)
        {
            return Close();
        }

        public Task HandleAsync(SingleLockerDownloadStartedMessage message, CancellationToken cancellationToken)
        {
            return Close();
        }

        public Task HandleAsync(SingleLockerDownloadFinishedMessage message, CancellationToken cancellationToken)
        {
            // Other downloads may still be running, so the flag is read from the manager rather
            // than simply set to true.
            IsUpdateButtonEnabled = !_lockerMigrationManager.IsLockerDownloadInProgress();
            return Task.CompletedTask;
        }
    }
}
