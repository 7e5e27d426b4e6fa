/*
 * Hosts the sidebar panels and keeps one of them active: locker info, selected item info, search
 * info or trash bin info. Event-aggregator messages set flags for search mode, trash bin selection
 * and the mounted locker, and ShowCurrentViewSidebar picks the panel from those flags in a fixed
 * priority order. Toggle messages and navigator folder changes collapse or expand the sidebar.
 * Each collapse or expand publishes a ParentContainerCollapsedMessage so other listeners can
 * follow.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Sidebar.LockerInfo.ViewModels;
using EvriLix.Sidebar.Messages;
using EvriLix.Sidebar.Messages.ViewChanges;
using EvriLix.Sidebar.SearchInfo.ViewModels;
using EvriLix.Sidebar.SelectedItemInfo.ViewModels;
using EvriLix.SystemBase.Utils;
using EvriLix.TrashBinUI.ViewModels;
using AllDeselectedMessage = EvriLix.Sidebar.Messages.ViewChanges.AllDeselectedMessage;

namespace EvriLix.Sidebar.SideBarContainer.ViewModels
{
    [AppScope(Scope.Gui, false, AppUsing.Gui)]
    public class SideBarContainerViewModel : Conductor<Screen>.Collection.OneActive, IHandle<MountedLockerPathMessage>,
        IHandle<AllDeselectedMessage>, IHandle<OpenSelectedItemInfoSidebar>, IHandle<SideBarToggleMessage>,
        IHandle<SearchModeChangedMessage>, IHandle<TrashBinSelectedMessage>
    {
        /// <summary>
        /// The four child panels are injected once, and activation switches between these same
        /// instances.
        /// </summary>
        private readonly LockerInfoViewModel _lockerInfoViewModel;
        private readonly SelectedItemInfoViewModel _selectedItemInfoViewModel;
        private readonly SearchInfoViewModel _searchInfoViewModel;
        private readonly TrashBinSideBarInfoViewModel _trashBinSideBarInfoViewModel;
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigator _navigator;

        /// <summary>
        /// Set by MountedLockerPathMessage. Its DecryptedPath is the locker root, where locker info
        /// is shown instead of the parent-folder info. It stays null until the first such message,
        /// which the ?. in ShowCurrentViewSidebar tolerates.
        /// </summary>
        private ILockerContainer _lockerContainer;
        /// <summary>
        /// Search mode outranks trash bin selection when the panel is chosen.
        /// </summary>
        private bool _isSearchMode;
        private bool _isTrashBinSelected;
        private bool _isCollapsed;
        private bool _nothingSelected;

        public SideBarContainerViewModel(LockerInfoViewModel lockerInfoViewModel,
            SelectedItemInfoViewModel selectedItemInfoViewModel,
            SearchInfoViewModel searchInfoViewModel,
            IEventAggregator eventAggregator,
            INavigator navigator,
            TrashBinSideBarInfoViewModel trashBinSideBarInfoViewModel)
        {
            _trashBinSideBarInfoViewModel = trashBinSideBarInfoViewModel;
            _eventAggregator = eventAggregator;
            _lockerInfoViewModel = lockerInfoViewModel;
            _selectedItemInfoViewModel = selectedItemInfoViewModel;


            // Starts expanded with nothing selected; both setters raise property-change
            // notifications.
            IsCollapsed = false;
            NothingSelected = true;

            // Only the locker and selected-item panels are added up front. Caliburn's OneActive
            // conductor adds any item passed to ActivateItemAsync that it does not yet hold, so
            // the search and trash bin panels join Items on first activation.
            Items.Add(_lockerInfoViewModel);
            Items.Add(_selectedItemInfoViewModel);

            _searchInfoViewModel = searchInfoViewModel;
            _navigator = navigator;
            // Lets an empty folder path collapse the sidebar through OnFolderChanged.
            _navigator.FolderChanged += OnFolderChanged;
        }

        public bool IsCollapsed
        {
            get => _isCollapsed;
            set => Set(ref _isCollapsed, value);
        }

        public bool NothingSelected
        {
            get => _nothingSelected;
            set => Set(ref _nothingSelected, value);
        }

        /// <summary>
        /// Sets the flag for bound views first, then announces the change on a background thread;
        /// the returned task completes when publishing does.
        /// </summary>
        private Task Collapse()
        {
            IsCollapsed = true;
            return _eventAggregator.PublishOnBackgroundThreadAsync(new ParentContainerCollapsedMessage(true));
        }

        private Task Expand()
        {
            IsCollapsed = false;
            return _eventAggregator.PublishOnBackgroundThreadAsync(new ParentContainerCollapsedMessage(false));
        }

        /// <summary>
        /// Falls back to the panel for the current context, and closes an open popup only when the
        /// message asks for it.
        /// </summary>
        public async Task HandleAsync(AllDeselectedMessage message, CancellationToken cancellationToken)
        {
            await ShowCurrentViewSidebar();

            if (message.ClosePopup)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new CloseActivePopupMessage());
            }
        }

        public async Task HandleAsync(OpenSelectedItemInfoSidebar message, CancellationToken cancellationToken)
        {
            // Clearing the trash bin flag means a later ShowCurrentViewSidebar no longer prefers
            // the trash bin panel.
            _isTrashBinSelected = false;

            await ActivateItemAsync(_selectedItemInfoViewModel);
            
            await _eventAggregator.PublishOnUIThreadAsync(new CloseActivePopupMessage());
        }

        /// <summary>
        /// Priority order is search mode, then trash bin, then a current folder path that is
        /// non-empty and differs from the locker root, otherwise locker info. Example: in a
        /// subfolder of the locker, with no search and no trash bin, the selected-item panel is
        /// activated and ShowParentFolderInfo is published. At the locker root the paths are equal,
        /// so locker info is shown. The comparison is ordinal and case-sensitive, and with no
        /// mounted locker any non-empty path counts as different.
        /// </summary>
        private async Task ShowCurrentViewSidebar()
        {
            if (_isSearchMode)
            {
                await ActivateItemAsync(_searchInfoViewModel);
            }
            else if (_isTrashBinSelected)
            {
                await ActivateItemAsync(_trashBinSideBarInfoViewModel);
            }
            else if (!string.IsNullOrEmpty(_navigator.CurrentFolder?.Path) &&
                     !string.Equals(_navigator.CurrentFolder.Path, _lockerContainer?.DecryptedPath))
            {
                await ActivateItemAsync(_selectedItemInfoViewModel);
                await _eventAggregator.PublishOnUIThreadAsync(new ShowParentFolderInfo());
            }
            else
            {
                await ActivateItemAsync(_lockerInfoViewModel);
            }
        }

        private void OnFolderChanged(object sender, Data.Client.Events.FolderChangeNavigationEventArgs e)
        {
            // Only a null folder or an empty path collapses; a non-empty path leaves the collapsed
            // state as it is.
            if (string.IsNullOrEmpty(e.Folder?.Path))
            {
                Collapse();
            }
        }

        public Task HandleAsync(SideBarToggleMessage message, CancellationToken cancellationToken)
        {
            // Either disabled sidebar actions or a hidden sidebar collapses it, so expanding needs
            // actions enabled and the sidebar visible.
            if (message.IsSidebarActionsDisabled || !message.IsSidebarVisible)
            {
                return Collapse();
            }

            return Expand();
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Empties the locker panel's share list before the base conductor runs its own
            // deactivation.
            _lockerInfoViewModel.Shares.Clear();
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public Task HandleAsync(SearchModeChangedMessage message, CancellationToken cancellationToken)
        {
            // Re-evaluates the panel with the new flag, so leaving search mode falls back to trash
            // bin, folder or locker info.
            _isSearchMode = message.IsSearchMode;
            return ShowCurrentViewSidebar();
        }

        public async Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            // A newly mounted locker resets trash bin selection and shows locker info directly,
            // bypassing the priority order in ShowCurrentViewSidebar.
            _isTrashBinSelected = false;
            _lockerContainer = message.LockerContainer;
            await ActivateItemAsync(_lockerInfoViewModel, cancellationToken);
        }

        public async Task HandleAsync(TrashBinSelectedMessage message, CancellationToken cancellationToken)
        {
            // Expanding first, when collapsed, makes the trash bin panel visible, though search
            // mode still wins in ShowCurrentViewSidebar.
            _isTrashBinSelected = true;

            if (_isCollapsed)
            {
                await Expand();
            }

            await ShowCurrentViewSidebar();
        }
    }
}
