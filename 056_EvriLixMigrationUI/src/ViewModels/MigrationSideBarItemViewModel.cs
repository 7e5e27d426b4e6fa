/*
 * A sidebar locker entry of Migration type that shows migration progress and a status tooltip. It
 * handles three aggregator messages: started and progress messages set MigrationIsRunning to true,
 * and finished sets it to false. A progress message updates MigrationProgress only when it is for
 * this entry's locker. Context menu setup, rename, cancel rename and F2 all go through
 * V1LockersGuard, which skips the work for lockers with the V1 crypto version. As a result, V1
 * lockers get no context menu and cannot be renamed from here. Deactivation closes the tooltip.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.MigrationUI.Contracts;
using EvriLix.MigrationUI.Messages;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using LockerMigrationStartedMessage = EvriLix.MigrationUI.Messages.LockerMigrationStartedMessage;
using LockerMigrationFinishedMessage = EvriLix.MigrationUI.Messages.LockerMigrationFinishedMessage;

namespace EvriLix.MigrationUI.ViewModels
{
    public class MigrationSideBarItemViewModel : LockerListItemViewModel, IMigrationSideBarItemViewModel,
        IHandle<SingleLockerMigrationProgressChangedMessage>,
        IHandle<LockerMigrationStartedMessage>,
        IHandle<LockerMigrationFinishedMessage>
    {
        private readonly ILockerListItemRenameService _lockerListItemRenameService;
        private readonly MigrationTooltipViewModel _migrationTooltipViewModel;

        private double _migrationProgress;
        private bool _migrationIsRunning;

        public double MigrationProgress
        {
            get => _migrationProgress;
            set => Set(ref _migrationProgress, value);
        }

        public bool MigrationIsRunning
        {
            get => _migrationIsRunning;
            set => Set(ref _migrationIsRunning, value);
        }

        public override LockerListItemType Type => LockerListItemType.Migration;

        public MigrationSideBarItemViewModel(
            IEventAggregator eventAggregator,
            IMainAppLockerManager lockerManager,
            ILockerListItemRenameService lockerListItemRenameService,
            IEnumerable<ICloudLockerMenuItemViewModel> menuItems,
            MigrationTooltipViewModel migrationTooltipViewModel,
            Locker locker) :
            base(eventAggregator, lockerManager, locker)
        {
            _migrationTooltipViewModel = migrationTooltipViewModel;
            _lockerListItemRenameService = lockerListItemRenameService;

            // The context menu is built once, at construction, and only for lockers that are not
            // V1.
            V1LockersGuard(() => SetupContextMenu(menuItems));
        }

        public async Task ShowStatus(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled before the await, so the click does not bubble to parent
            // elements; if Source is not a FrameworkElement, the as cast passes null.
            e.Handled = true;
            await _migrationTooltipViewModel.ShowPopup(e.Source as FrameworkElement, Value);
        }

        public void CancelRename()
        {
            V1LockersGuard(() => _lockerListItemRenameService.CancelRename(this));
        }

        public async Task Rename(object sender, RoutedEventArgs e)
        {
            await V1LockersGuard(() => _lockerListItemRenameService.RenameLocker(this));
        }

        public override void OnKeyboardKeyClicked(KeyEventArgs e)
        {
            // Keys other than F2 are ignored, and for V1 lockers even F2 starts no rename.
            V1LockersGuard(() =>
            {
                if (e.Key == Key.F2)
                {
                    InitializeRename();
                }
            });
        }

        public Task HandleAsync(SingleLockerMigrationProgressChangedMessage message, CancellationToken cancellationToken)
        {
            // The running flag is set for a progress message about any locker; only the progress
            // value is limited to this entry's locker, for example a message for another locker at
            // 0.4 leaves MigrationProgress unchanged.
            MigrationIsRunning = true;
            if (message.LockerId == Value.LockerId)
            {
                MigrationProgress = message.Progress;
            }
            return Task.CompletedTask;
        }

        public Task HandleAsync(LockerMigrationStartedMessage message, CancellationToken cancellationToken)
        {
            MigrationIsRunning = true;
            return Task.CompletedTask;
        }

        public Task HandleAsync(LockerMigrationFinishedMessage message, CancellationToken cancellationToken)
        {
            MigrationIsRunning = false;
            return Task.CompletedTask;
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Closes the popup so it does not stay open after the item is deactivated.
            _migrationTooltipViewModel.IsOpen = false;

            return base.OnDeactivateAsync(close, cancellationToken);
        }

        protected override void OnLockerUpdate()
        {
            // Method intentionally left empty.
        }

        private void InitializeRename()
        {
            _lockerListItemRenameService.RenameInitialize(this);
        }

        /// <summary>
        /// Synchronous overload; the version is read from Value at call time, so the check follows
        /// the locker's current crypto version.
        /// </summary>
        private void V1LockersGuard(System.Action action)
        {
            if (Value.CloudCryptoVersion == MigrationConstants.V1_LOCKER_VERSION)
            {
                return;
            }

            action();
        }

        /// <summary>
        /// Async overload that callers can await; for a V1 locker it returns a completed task
        /// without running the delegate.
        /// </summary>
        private async Task V1LockersGuard(System.Func<Task> task)
        {
            if (Value.CloudCryptoVersion == MigrationConstants.V1_LOCKER_VERSION)
            {
                return;
            }

            await task();
        }
    }
}
