/*
 * Hosts the file explorer screen and switches it between container screens: an
 * IFileExplorerContainerFactory picks one from a file count, the current locker id and whether the
 * navigator is at the locker's root folder. Messages from the event aggregator feed that choice.
 * Mount messages store the locker container and id, search-mode messages store a flag, and count,
 * empty-state, trash-bin and paste messages re-run the pick. Re-picks are dropped while this
 * conductor is inactive. Activation also loads the sidebar width, starts locker-size publishing
 * and toggles the menu bar, and Ctrl+Shift+R flips restoration mode.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using EvriLix.Core;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.MenuBar;
using MenuBarToggleMessage = EvriLix.Data.Client.Messages.MenuBar.MenuBarToggleMessage;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.Factories.Contracts;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Services.LockerSizeUpdate;
using EvriLix.Services.Messages;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;
using EvriLix.UICommon;
using EvriLix.Sidebar.LeftSideBar.ViewModels;
using EvriLix.Sidebar.SideBarContainer.ViewModels;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// A conductor with one active child screen, whose active item is the container last chosen by
    /// the factory.
    /// </summary>
    [AppScope(Scope.Singleton, false, AppUsing.Specific)]
    public class FileExplorerContainerViewModel : Conductor<IScreen>.Collection.OneActive,
        IHandle<MountedLockerPathMessage>,
        IHandle<SearchModeChangedMessage>,
        IHandle<InitiatePasteMessage>,
        IHandle<EmptyStateChangedMessage>,
        IHandle<ApplicationUnlockedMessage>,
        IHandle<FilesCountChangedMessage>,
        IHandle<TrashBinSelectedMessage>
    {
        /// <summary>
        /// Passed as the file count for empty-state and trash-bin messages, and on activation when
        /// there are no lockers.
        /// </summary>
        private const int EMPTY_EXPLORER_ITEMS_COUNT = 0;

        private readonly INavigator _navigator;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly ILockerSizeUpdateService _lockerSizeUpdateService;
        private readonly IFileExplorerContainerFactory _fileExplorerContainerFactory;
        private readonly IFileClipboardService _fileClipboardService;

        /// <summary>
        /// Set by MountedLockerPathMessage and null until one arrives; navigation and the
        /// root-folder test read its DecryptedPath.
        /// </summary>
        private ILockerContainer _lockerContainer;
        private Guid _currentLockerId;
        private bool _isSearchMode;
        private int _leftSidebarWidth;
        /// <summary>
        /// Holds the state last published in a RestorationModeToggleMessage, so each key press
        /// sends the opposite value.
        /// </summary>
        private bool _restorationModeToggledOn;
        private IFileExplorerContainer _activeContainer;
        private readonly ILockerManager _lockerManager;

        public CommandBarViewModel CommandBarViewModel { get; }
        public SideBarContainerViewModel SideBarContainerViewModel { get; }
        public LeftSideBarViewModel LeftSideBarViewModel { get; }
        public BannerContainerViewModel BannerContainerViewModel { get; }

        public int LeftSidebarWidth
        {
            get => _leftSidebarWidth;
            // Every assignment is persisted, including the one in OnActivateAsync that loads the
            // stored width and writes it back.
            set
            {
                Set(ref _leftSidebarWidth, value);
                _userSettingsManager.SetLeftSidebarWidth(value, true);
            }
        }

        public FileExplorerContainerViewModel(
            CommandBarViewModel commandBarViewModel,
            INavigator navigator,
            IEventAggregator eventAggregator,
            SideBarContainerViewModel sideBarContainerViewModel,
            LeftSideBarViewModel leftSideBarViewModel,
            BannerContainerViewModel bannerContainerViewModel,
            IUserSettingsManager userSettingsManager,
            ILockerSizeUpdateService lockerSizeUpdateService,
            IFileExplorerContainerFactory fileExplorerContainerFactory,
            IFileClipboardService fileClipboardService,
            ILockerManager lockerManager)
        {
            _lockerManager = lockerManager;
            _navigator = navigator;

            CommandBarViewModel = commandBarViewModel;
            // ConductWith ties each child view model's activation and deactivation to this
            // conductor's own lifecycle.
            CommandBarViewModel.ConductWith(this);

            _eventAggregator = eventAggregator;

            SideBarContainerViewModel = sideBarContainerViewModel;
            SideBarContainerViewModel.ConductWith(this);
            
            LeftSideBarViewModel = leftSideBarViewModel;
            LeftSideBarViewModel.ConductWith(this);

            BannerContainerViewModel = bannerContainerViewModel;
            BannerContainerViewModel.ConductWith(this);

            _userSettingsManager = userSettingsManager;
            _lockerSizeUpdateService = lockerSizeUpdateService;
            _fileExplorerContainerFactory = fileExplorerContainerFactory;
            _fileClipboardService = fileClipboardService;
        }

        /// <summary>
        /// Returns true only when a different, non-null container was activated and its
        /// AfterActivate awaited; the same container is refreshed instead, and null does nothing.
        /// </summary>
        private async Task<bool> ActivateIfNotActive(IFileExplorerContainer item)
        {
            if (item != null && ActiveItem != item)
            {
                await ActivateItemAsync(item);
                await item.AfterActivate();
                return true;
            }

            if (item != null && ActiveItem == item)
            {
                item.RefreshContainer();
            }

            return false;
        }

        private async Task OnExplorerContentsChanged(int filesCount)
        {
            // Only update the UI for the active container screen
            // It's important to avoid unnecessary computation
            if (!IsActive)
            {
                return;
            }

            await OnActiveExplorerContentsChanged(filesCount);
        }

        private async Task OnActiveExplorerContentsChanged(int filesCount)
        {
            // Case-insensitive path compare; if both the current folder and the locker container
            // are null, string.Equals returns true, so isRootFolder is true with nothing mounted.
            var isRootFolder = string.Equals(
                _navigator.CurrentFolder?.Path,
                _lockerContainer?.DecryptedPath,
                StringComparison.InvariantCultureIgnoreCase);

            // Example: 0 files at the locker root gives GetFilesExplorerContainer(0, lockerId,
            // true), and a different result from last time replaces the active screen.
            _activeContainer = _fileExplorerContainerFactory.GetFilesExplorerContainer(filesCount, _currentLockerId, isRootFolder);

            // The non-empty check keeps the locker info from being published in the
            // null-equals-null case above.
            if (!string.IsNullOrEmpty(_navigator.CurrentFolder?.Path) && isRootFolder)
            {
                await _lockerSizeUpdateService.PublishLockerInfo();
            }

            await ActivateIfNotActive(_activeContainer);
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Called directly rather than through OnExplorerContentsChanged, whose IsActive check
            // would drop the call because base activation has not run yet.
            if (_lockerManager.Lockers.IsNullOrEmpty())
            {
                await OnActiveExplorerContentsChanged(EMPTY_EXPLORER_ITEMS_COUNT);
            }

            // The base conductor activation runs after the empty-locker container has been chosen,
            // so that screen is already the active item.
            await base.OnActivateAsync(cancellationToken);

            SettingsManager.IsMainAppLocked = false;

            LeftSidebarWidth = _userSettingsManager.GetLeftSidebarWidth();

            // Not awaited, so activation goes on to the menu-bar and ready messages without
            // waiting for the locker info.
            TaskRunner.Run(_lockerSizeUpdateService.PublishLockerInfo);

            await _eventAggregator.PublishOnBackgroundThreadAsync(new MenuBarToggleMessage(true));
            await _eventAggregator.PublishOnUIThreadAsync(new ApplicationReadyMessage());
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // The menu bar is disabled before the base deactivation of the children runs.
            await _eventAggregator.PublishOnUIThreadAsync(new MenuBarToggleMessage(false));
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        public void NavigateBack()
        {
            // While in search mode, back navigation is blocked as long as the
            // FileExplorerViewModel reports an item being renamed.
            if (ActiveItem != null && _isSearchMode && ActiveItem is FileExplorerViewModel viewModel && viewModel.HasRenamingItems())
            {
                return;
            }

            var path = _lockerContainer?.DecryptedPath;

            if (path != null)
            {
                _navigator.Back(path);
            }
            
        }

        public void ExplorerMouseButtonUp(MouseButtonEventArgs e)
        {
            if (_lockerContainer == null)
            {
                return;
            }

            switch (e.ChangedButton)
            {
                case MouseButton.XButton1:
                    // Like NavigateBack, the mouse side buttons do nothing unless a vault is
                    // mounted.
                    _navigator.Back(_lockerContainer.DecryptedPath);
                    break;
                case MouseButton.XButton2:
                    _navigator.Forward(_lockerContainer.DecryptedPath);
                    break;
            }
        }

        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            _lockerContainer = message.LockerContainer;
            // With no locker in the message, the id falls back to Guid.Empty, and that value
            // reaches the factory on the next re-pick.
            _currentLockerId = message.Locker?.LockerId ?? Guid.Empty;

            return Task.CompletedTask;
        }
        public Task HandleAsync(SearchModeChangedMessage message, CancellationToken cancellationToken)
        {
            _isSearchMode = message.IsSearchMode;

            return Task.CompletedTask;
        }

        public async Task HandleAsync(InitiatePasteMessage message, CancellationToken cancellationToken)
        {
            // _activeContainer is set only after contents have changed at least once, so paste
            // does nothing before that has happened.
            if (_activeContainer == null || !_activeContainer.IsPasteEnabled)
            {
                return;
            }

            // The clipboard item count is passed as the file count, so the factory chooses its
            // container before ClipboardPasteActionMessage is published.
            await OnExplorerContentsChanged(_fileClipboardService.GetAllItems().Count);
            await _eventAggregator.PublishOnUIThreadAsync(new ClipboardPasteActionMessage());
        }

        public Task HandleAsync(EmptyStateChangedMessage message, CancellationToken cancellationToken)
        {
            return OnExplorerContentsChanged(EMPTY_EXPLORER_ITEMS_COUNT);
        }


        public async Task OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Repeated Ctrl+Shift+R presses alternate between publishing true and false, starting
            // with true.
            if (LockerRestoreCombinationKeysDown(e) && !_restorationModeToggledOn)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new RestorationModeToggleMessage(true));
                _restorationModeToggledOn = true;
                
            }
            else if (LockerRestoreCombinationKeysDown(e) && _restorationModeToggledOn)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new RestorationModeToggleMessage(false));
                _restorationModeToggledOn = false;
            }
        }

        private bool LockerRestoreCombinationKeysDown(KeyEventArgs e)
        {
            // Only the Control and Shift bits are masked, so Ctrl+Shift+Alt+R also matches; Ctrl+R
            // alone does not.
            return e.Key == Key.R
                   && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                   && (e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        public Task HandleAsync(ApplicationUnlockedMessage message, CancellationToken cancellationToken)
        {
            // Refreshes whatever container was last chosen without asking the factory again, and
            // does nothing if none was chosen yet.
            _activeContainer?.RefreshContainer();

            return Task.CompletedTask;
        }

        public Task HandleAsync(FilesCountChangedMessage message, CancellationToken cancellationToken)
        {
            return OnExplorerContentsChanged(message.Count);
        }

        private Task RefreshContainerWithCurrentFileCount()
        {
            var count = _lockerContainer
                .GetLockerContents()
                .Count(x => !x.IsSyncFile() && !x.IsSyncFolder());

            return OnExplorerContentsChanged(count);
        }

        public Task HandleAsync(TrashBinSelectedMessage message, CancellationToken cancellationToken)
        {
            return OnExplorerContentsChanged(EMPTY_EXPLORER_ITEMS_COUNT);
        }
    }
}
