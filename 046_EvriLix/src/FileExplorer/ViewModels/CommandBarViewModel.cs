/*
 * Backs the explorer's command bar: breadcrumbs for the current folder, back and forward
 * navigation, the search box, drag-and-drop onto breadcrumbs, and an ordered set of buttons.
 * Navigation state comes from the navigator's FolderChanged and StacksChanged events, which are
 * subscribed only while the screen is active, and each folder change rebuilds the breadcrumbs. The
 * locker container arrives later through MountedLockerPathMessage, and locker breadcrumbs are not
 * built until it is set. Search text flows through the SearchCriteria setter, which switches
 * search mode and publishes mode, criteria and filter messages. Other messages reset the
 * breadcrumbs and the search watermark.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Core.Exception;
using EvriLix.Core.Extensions;
using EvriLix.Core.Wrappers;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Events;
using FolderChangeNavigationEventArgs = EvriLix.Data.Client.Events.FolderChangeNavigationEventArgs;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.FileExplorer.Enums;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Properties;
using EvriLix.Services.DragDropService;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Extensions;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;
using EvriLix.OnboardingUI.ViewModels;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// Handles five message types: the mounted locker is stored, and the other handlers rebuild
    /// breadcrumbs, reset the search bar or follow search mode.
    /// </summary>
    [AppScope(Scope.Shared)]
    public class CommandBarViewModel : Screen, IHandle<MountedLockerPathMessage>, IHandle<CurrentSearchNameMessage>, IHandle<EmptyStateChangedMessage>, IHandle<TrashBinSelectedMessage>, IHandle<SearchModeChangedMessage>
    {
        /// <summary>
        /// Expression-bodied, so each read returns a new Lazy that loads the folder icon the first
        /// time its Value is read.
        /// </summary>
        public Lazy<ImageSource> DefaultIcon => new Lazy<ImageSource>(() => Properties.Resources.Folder_36.ToImageSource());
        public BindableCollection<BreadCrumbItemViewModel> PathItems { get; } = new BindableCollection<BreadCrumbItemViewModel>();
        public BindableCollection<ICommandBarButton> Buttons { get; } = new BindableCollection<ICommandBarButton>();
        /// <summary>
        /// Both are false during search. NotifyPropertiesChange raises their notifications when the
        /// navigator's stacks, the folder or the search mode change.
        /// </summary>
        public bool CanBack => _navigator.CanGoBackward && !IsSearchMode;
        public bool CanForward => _navigator.CanGoForward && !IsSearchMode;
        public bool CanSearch
        {
            get => _canSearch;
            set => Set(ref _canSearch, value);
        }
        /// <summary>
        /// Read live from the current container; OnNavigatedFolder raises its change notification
        /// after each folder change.
        /// </summary>
        public bool IsCloudLocker => _currentContainer.IsCloudLocker;
        /// <summary>
        /// Raised when entering search mode and after every accepted change of the search text, so
        /// the view can keep focus in the search box.
        /// </summary>
        public event EventHandler FocusSearchField;
        public bool IsSearchMode
        {
            get => _isSearchMode;
            set => Set(ref _isSearchMode, value);
        }

        public string CurrentSearchName
        {
            get => _currentSearchName;
            set => Set(ref _currentSearchName, value);
        }

        private string _searchCriteria = string.Empty;
        public string SearchCriteria
        {
            get => _searchCriteria;
            set {
                // True only when the new text would flip the mode: blank text while searching, or
                // non-blank text while not searching.
                if (IsSearchMode == string.IsNullOrWhiteSpace(value)) {
                    // If the stored text already equals the new text minus leading spaces, nothing
                    // changes and no messages are sent.
                    if (_searchCriteria == value?.TrimStart()) {
                        return;
                    }

                    // Entering search also raises FocusSearchField. Leaving it makes
                    // UpdateSearchMode set this property to an empty string, so that inner call
                    // publishes its own criteria and filter messages before this call continues.
                    var mode = !string.IsNullOrWhiteSpace(value);
                    UpdateSearchMode(mode);
                    _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(mode));
                }
                // Only leading whitespace is removed, so "  abc " is stored as "abc ". Example:
                // with search off, "  abc" turns search on, publishes
                // SearchModeChangedMessage(true), then stores "abc".
                Set(ref _searchCriteria, value.TrimStart());
                _eventAggregator.PublishOnUIThreadAsync(new SearchCriteriaMessage(_searchCriteria));
                _lockerEventsWrapper.SendSearchActionToAnalytics(IsCloudLocker);

                // Built after any mode update above, so IsSearchMode already reflects the new
                // text. With no current folder, the path is empty.
                var filter = new EvriLix.Services.Index.Filter {
                    FolderPath = _navigator.CurrentFolder?.Path ?? string.Empty,
                    SearchCriteria = _searchCriteria,
                    IsSearchMode = _isSearchMode
                };
                _eventAggregator.PublishOnUIThreadAsync(new SearchFilterChanged(filter));
                FocusSearchField?.Invoke(this, EventArgs.Empty);
            }
        }

        public EndOnboardingViewModel EndOnboardingViewModel { get; }

        /// <summary>
        /// Friendly path that the breadcrumbs compare against to show the trash bin crumb instead
        /// of splitting a locker path.
        /// </summary>
        private const string TRASH_BIN_PATH = "Trash bin";

        private readonly INavigator _navigator;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IMelranexLogger _logger;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICurrentContainer _currentContainer;
        private readonly IDragDropService _dragDropService;
        private readonly ILockerEventsWrapper _lockerEventsWrapper;
        /// <summary>
        /// Set only by the MountedLockerPathMessage handler. Breadcrumbs for locker paths need it,
        /// and Back/Forward pass its DecryptedPath to the navigator.
        /// </summary>
        private ILockerContainer _lockerContainer;
        private bool _isSearchMode;
        private bool _canSearch;
        /// <summary>
        /// Watermark text shown in the search box; ToggleSearchBar replaces it.
        /// </summary>
        private string _currentSearchName = Strings.SearchPlaceholder;

        public CommandBarViewModel(
            ICommandBarButton[] buttons,
            INavigator navigator,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            ICurrentContainer currentContainer,
            IDragDropService dragDropService,
            ILockerEventsWrapper lockerEventsWrapper,
            IMelranexLogger logger,
            EndOnboardingViewModel endOnboardingViewModel)
        {
            _navigator = navigator;
            _messageDialogService = messageDialogService;
            _eventAggregator = eventAggregator;
            _currentContainer = currentContainer;
            _dragDropService = dragDropService;
            _lockerEventsWrapper = lockerEventsWrapper;
            _logger = logger;
            EndOnboardingViewModel = endOnboardingViewModel;

            // Buttons are ordered and attached as soon as the view model is built, before any
            // activation.
            SetupButtons(buttons);
        }

        #region Overrides of Screen

        /// <summary>
        /// Subscribes to navigator events only while active and clears the back/forward stacks
        /// before the first breadcrumbs are built.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            _navigator.FolderChanged += OnNavigatedFolder;
            _navigator.StacksChanged += NotifyPropertiesChange;

            _navigator.ClearStacks();

            PopulateBreadCrumbs(_navigator.CurrentFriendlyPath);

            return base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Removes the same two handlers, so a deactivated bar neither rebuilds breadcrumbs nor
        /// updates CanBack/CanForward.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            _navigator.FolderChanged -= OnNavigatedFolder;
            _navigator.StacksChanged -= NotifyPropertiesChange;

            return base.OnDeactivateAsync(close, cancellationToken);
        }

        #endregion

        /// <summary>
        /// Refreshes the navigation flags and the cloud indicator, then rebuilds breadcrumbs from
        /// the friendly path carried by the event.
        /// </summary>
        private void OnNavigatedFolder(object sender, FolderChangeNavigationEventArgs folderChangeNavigationEventArgs)
        {
            NotifyPropertiesChange(this, EventArgs.Empty);
            NotifyOfPropertyChange(nameof(IsCloudLocker));

            PopulateBreadCrumbs(folderChangeNavigationEventArgs.FriendlyPath);
        }

        private void PopulateBreadCrumbs(string friendlyPath)
        {
            try {
                // The list is always cleared first, so each early return leaves only a special
                // crumb or nothing.
                PathItems.Clear();

                if (string.IsNullOrWhiteSpace(friendlyPath)) {
                    AddEmptyBreadCrumb();
                    return;
                }

                if (friendlyPath == TRASH_BIN_PATH) {
                    AddTrashBinBreadCrumb();
                    return;
                }

                // Without a mounted locker there is no root path for the first segment, so the
                // crumbs stay empty.
                if (_lockerContainer == null) {
                    _logger.Warning("unable to populate breadcrumbs: locker container is null.");
                    return;
                }

                string[] splitFriendlyPath = friendlyPath.Split(Path.DirectorySeparatorChar);
                // More than five segments counts as a long path. For example, six segments mark
                // the first five for truncation and leave the last one whole.
                bool isLongPath = TruncatePath(splitFriendlyPath);

                var splitPath = string.Empty;
                for (var index = 0; index < splitFriendlyPath.Length; index++) {

                    // The first segment is the locker's display name, so it maps to the decrypted
                    // root rather than to its own text. Later segments are appended with
                    // IO.PathCombine, so each crumb's path grows by one segment.
                    if (index == 0) {
                        splitPath = _lockerContainer.DecryptedPath;
                    } else {
                        splitPath = IO.PathCombine(splitPath, splitFriendlyPath[index]);
                    }

                    // Only the root crumb is typed by locker kind, and a missing current container
                    // counts as local. ItemTag is "0" exactly when TruncateLongPath is true. Only
                    // the last crumb is the tail, which keeps it from being a drop target.
                    PathItems.Add(new BreadCrumbItemViewModel(GetBreadCrumbType(index == 0, _currentContainer?.IsCloudLocker ?? false)) {
                        BreadCrumbItemText = splitFriendlyPath[index],
                        BreadCrumbPath = IO.PathCombine(_lockerContainer.DecryptedPath, splitPath),
                        TruncateLongPath = !(splitFriendlyPath.Length - 1 == index) && isLongPath,
                        ItemTag = isLongPath && splitFriendlyPath.Length - 1 != index ? "0" : "1",
                        IsTailItem = splitFriendlyPath.Length - 1 == index
                    });
                }
            } catch (Exception ex) {
                // Any failure is logged and keeps whatever crumbs were added before it.
                _logger.Error("Failed populating breadcrumbs.", ex);
            }
        }

        /// <summary>
        /// The trash crumb has an empty path, so OpenBreadCrumbPath ignores clicks on it and it
        /// never becomes a drop target.
        /// </summary>
        private void AddTrashBinBreadCrumb()
        {
            PathItems.Add(new BreadCrumbItemViewModel(BreadCrumbType.TrashBin) {
                BreadCrumbItemText = TRASH_BIN_PATH,
                BreadCrumbPath = string.Empty,
                TruncateLongPath = false,
                ItemTag = "1",
                IsTailItem = false
            });
        }

        /// <summary>
        /// Shown when there is no friendly path. As with the trash crumb, its empty path disables
        /// navigation and dropping.
        /// </summary>
        private void AddEmptyBreadCrumb()
        {
            PathItems.Add(new BreadCrumbItemViewModel(BreadCrumbType.NoLockers) {
                BreadCrumbItemText = Strings.NoLockers,
                BreadCrumbPath = string.Empty,
                TruncateLongPath = false,
                ItemTag = "1",
                IsTailItem = true
            });
        }

        private BreadCrumbType GetBreadCrumbType(bool isRoot, bool isCloudLocker)
        {
            if (isRoot) {
                if (!isCloudLocker) {
                    return BreadCrumbType.LocalLocker;
                }
                return BreadCrumbType.CloudLocker;
            }
            return BreadCrumbType.Folder;
        }

        /// <summary>
        /// Exactly five segments leaves every crumb untruncated.
        /// </summary>
        private bool TruncatePath(string[] splitFriendlyPath)
        {
            return splitFriendlyPath.Length > 5;
        }

        /// <summary>
        /// Called from the view with the clicked crumb. Anything else, or a crumb with a blank
        /// path, is ignored.
        /// </summary>
        public void OpenBreadCrumbPath(object sender)
        {
            if (sender is BreadCrumbItemViewModel item && !string.IsNullOrWhiteSpace(item.BreadCrumbPath)) {
                _navigator.Navigate(new Folder(item.BreadCrumbPath), null, null);
            }
        }

        /// <summary>
        /// Only LockerCoreException is caught: the flags are refreshed, the error is logged and its
        /// message shown. Other exceptions propagate to the caller.
        /// </summary>
        public void Back()
        {
            try {
                _navigator.Back(_lockerContainer.DecryptedPath);
            } catch (LockerCoreException ex)
            {
                NotifyPropertiesChange(this, EventArgs.Empty);
                _logger.Error("Failed to navigate back using address bar", ex);
                _messageDialogService.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors Back, passing the locker's decrypted root to the navigator.
        /// </summary>
        public void Forward()
        {
            try {
                _navigator.Forward(_lockerContainer.DecryptedPath);
            } catch (LockerCoreException ex)
            {
                NotifyPropertiesChange(this, EventArgs.Empty);
                _logger.Error("Failed to navigate forward using address bar", ex);
                _messageDialogService.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Leaves search mode locally first, which clears the search text, then notifies other
        /// subscribers and waits for the publish.
        /// </summary>
        public async Task CloseSearch()
        {
            UpdateSearchMode(false);
            await _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(false));
        }

        /// <summary>
        /// Entering search always raises FocusSearchField, even when already searching; otherwise
        /// an unchanged mode returns early. Leaving search clears SearchCriteria through its
        /// setter, which publishes the empty criteria and filter.
        /// </summary>
        private void UpdateSearchMode(bool isSearchMode)
        {
            if (isSearchMode) {
                FocusSearchField?.Invoke(this, EventArgs.Empty);
            }
            if (IsSearchMode == isSearchMode) {
                return;
            }

            IsSearchMode = isSearchMode;
            if (!isSearchMode) {
                SearchCriteria = string.Empty;
            }

            NotifyPropertiesChange(this, EventArgs.Empty);
        }

        #region Drag and Drop

        /// <summary>
        /// DraggedOver and ItemDragEnter share SetDropTarget, which ignores anything that isn't a
        /// breadcrumb and then leaves the event unhandled.
        /// </summary>
        public void DraggedOver(object dropTarget, DragEventArgs e)
        {
            SetDropTarget(dropTarget as BreadCrumbItemViewModel, e);
        }

        public void ItemDragEnter(object dropTarget, DragEventArgs e)
        {
            SetDropTarget(dropTarget as BreadCrumbItemViewModel, e);
        }

        private void SetDropTarget(BreadCrumbItemViewModel item, DragEventArgs e)
        {
            if (item == null) return;
            SetItemDropTarget(item, e);
            SetDragDropEffect(item, e);
            // Marked handled only for breadcrumbs, after both the highlight flag and the effect
            // are set.
            e.Handled = true;
        }

        public void ItemDragLeave(object dropTarget, DragEventArgs e)
        {
            if (dropTarget is BreadCrumbItemViewModel item) {
                _dragDropService.ClearItemDropTarget(item, e);
            }
        }

        public async Task Dropped(object dropTarget, DragEventArgs e)
        {
            if (!(dropTarget is BreadCrumbItemViewModel)) return;

            var item = (BreadCrumbItemViewModel)dropTarget;

            // The target flag is recomputed at drop time rather than taken from the last drag-over
            // event.
            SetItemDropTarget(item, e);

            // Dropping onto the folder already open is ignored; the paths are compared without
            // regard to case.
            if (!item.IsDropTarget || item.BreadCrumbPath.EqualsIgnoringCase(_navigator.CurrentFolder.Path)) return;
            if (!_dragDropService.AreDropItemsValid(e.Data)) return;

            await _dragDropService.ItemsDropped(item, e);
        }

        /// <summary>
        /// A crumb accepts drops only if it isn't the tail, has a non-blank path and holds dragged
        /// data the service accepts.
        /// </summary>
        private bool IsValidDropTarget(BreadCrumbItemViewModel dropTarget, DragEventArgs e)
        {
            return !dropTarget.IsTailItem &&
                   !string.IsNullOrWhiteSpace(dropTarget.BreadCrumbPath) &&
                   _dragDropService.AreDropItemsValid(e.Data);
        }

        private void SetItemDropTarget(BreadCrumbItemViewModel dropTarget, DragEventArgs e)
        {
            // The highlight also requires the service to accept the drag source; SetDragDropEffect
            // checks only IsValidDropTarget.
            dropTarget.IsDropTarget =
                IsValidDropTarget(dropTarget, e) &&
                _dragDropService.IsDropSourceValid(e);
        }

        private void SetDragDropEffect(
            BreadCrumbItemViewModel dropTarget,
            DragEventArgs e)
        {
            if (!IsValidDropTarget(dropTarget, e)) {
                e.Effects = DragDropEffects.None;
                return;
            }

            // Valid targets ask the service to apply the Move effect, and invalid ones get None
            // directly.
            _dragDropService.SetDragDropEffect(e, DragDropEffects.Move);
        }

        #endregion

        /// <summary>
        /// If the current container has no locker, the error is logged and the message is dropped,
        /// keeping the previous locker container.
        /// </summary>
        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            if (_currentContainer.GetLocker() == null) {
                _logger.Error("Unexpected null locker from CurrentContainer!");
                return Task.CompletedTask;
            }

            _lockerContainer = message.LockerContainer;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Shared by navigator events and internal state changes; it only refreshes the two
        /// navigation flags.
        /// </summary>
        private void NotifyPropertiesChange(object sender, EventArgs e)
        {
            NotifyOfPropertyChange(nameof(CanBack));
            NotifyOfPropertyChange(nameof(CanForward));
        }

        public async Task CommandBarHotkeyPressed(object sender, KeyEventArgs e)
        {
            // Escape closes search only while searching; other keys are ignored.
            if (e.Key == Key.Escape && IsSearchMode) {
                await CloseSearch();
            }
        }

        /// <summary>
        /// Enables search only when a container is present and mounted, sets the watermark from
        /// name, and clears navigation history so back/forward start empty.
        /// </summary>
        private void ToggleSearchBar(string name)
        {
            CanSearch = _currentContainer.HasValue && _currentContainer.Value.IsMounted;
            CurrentSearchName = string.Format(Strings.SearchWatermark, name);
            _navigator.ClearStacks();

            NotifyPropertiesChange(this, EventArgs.Empty);
        }

        public Task HandleAsync(CurrentSearchNameMessage message, CancellationToken cancellationToken)
        {
            ToggleSearchBar(message.Name);
            return Task.CompletedTask;
        }

        public Task HandleAsync(EmptyStateChangedMessage message, CancellationToken cancellationToken)
        {
            // With no lockers, the NoLockers crumb is shown and the watermark is formatted with an
            // empty name.
            PopulateBreadCrumbs(string.Empty);
            ToggleSearchBar(string.Empty);
            return Task.CompletedTask;
        }

        public Task HandleAsync(TrashBinSelectedMessage message, CancellationToken cancellationToken)
        {
            PopulateBreadCrumbs(TRASH_BIN_PATH);
            ToggleSearchBar(string.Empty);
            // Published without awaiting. This view model's own search state changes only through
            // the SearchModeChangedMessage handler below, if it receives the message.
            if (_isSearchMode) {
                _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(false), cancellationToken);
            }
            return Task.CompletedTask;
        }

        public Task HandleAsync(SearchModeChangedMessage message, CancellationToken cancellationToken)
        {
            // Keeps local search mode in step with messages from elsewhere. A value equal to the
            // current mode changes nothing, apart from refocusing when it is true.
            UpdateSearchMode(message.IsSearchMode);
            return Task.CompletedTask;
        }
        
        #region Logic
        
        /// <summary>
        /// Buttons are added in ascending OrderNo and conducted with this screen, so Caliburn
        /// activates and deactivates them along with the command bar. Each must derive from Screen,
        /// or the cast throws.
        /// </summary>
        private void SetupButtons(ICommandBarButton[] buttons)
        {
            foreach (var button in buttons.OrderBy(b => b.OrderNo)) {
                Buttons.Add(button);
                ((Screen)button).ConductWith(this);
            }
        }
        
        #endregion

    }
}
