/*
 * Shared base for the file explorer screens. It keeps permission flags, search mode and trash-bin
 * state in step with event-aggregator messages, and handles the view's drag-over, drop, drag-out
 * and rubber-band selection mouse events. Permission flags are re-read from
 * ILockerPermissionManager when a locker path is mounted or permissions are cleared, and together
 * with search mode they decide whether new folders and drops are accepted. ExplorerMouseMove
 * starts drag-out, remembers the last item under the pointer in _dragOriginItem, and stays idle
 * while a selection drag runs between StartDragToSelect and EndDragToSelect. Subclasses must
 * supply AllDeselected and may override the virtual hooks.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.Helpers;
using EvriLix.FileExplorer.Messages;
using EvriLix.Shared.Contracts;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.DragDropService;
using EvriLix.Shell.Messages;
using EvriLix.UIControls.Interfaces;
using EvriLix.Application.Utils;

namespace EvriLix.FileExplorer.ViewModels
{
    public abstract class BaseFileExplorerViewModel : Screen,
        IHandle<SearchModeChangedMessage>,
        IHandle<MountedLockerPathMessage>,
        IHandle<TrashBinSelectedMessage>,
        IHandle<CurrentLockerPermissionsClearedMessage>
    {
        private readonly INavigator _navigator;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDragDropService _dragDropService;
        private readonly ILockerPermissionManager _lockerPermissionManager;
        private readonly IMelranexLogger _logger;
        private readonly IBugsnagErrorLogger _bugsnagErrorLogger;

        protected readonly ILockerShareEventsService LockerShareEventsService;

        private bool _canEditAddDeleteFiles;

        public virtual bool CanEditAddDeleteFiles
        {
            get => _canEditAddDeleteFiles;
            set
            {
                // Set only raises a change for this property, so the derived IsNewFolderEnabled is
                // announced separately to keep bindings current.
                Set(ref _canEditAddDeleteFiles, value);
                NotifyOfPropertyChange(nameof(IsNewFolderEnabled));
            }
        }

        private bool _canHandleOwnerAccess;

        public virtual bool CanHandleOwnerAccess
        {
            get => _canHandleOwnerAccess;
            set => Set(ref _canHandleOwnerAccess, value);
        }

        private bool _isSearchMode;

        public virtual bool IsSearchMode
        {
            get => _isSearchMode;
            set
            {
                Set(ref _isSearchMode, value);

                NotifyOfPropertyChange(nameof(IsNewFolderEnabled));

                // Leaving search mode raises FocusingExplorer so the view can give keyboard focus
                // back to the explorer. Entering search mode does not raise it.
                if (!value)
                {
                    OnFocusingExplorer();
                }
            }
        }

        private bool _isTrashBinSelected;

        public bool IsTrashBinSelected
        {
            get => _isTrashBinSelected;
            set => Set(ref _isTrashBinSelected, value);
        }

        /// <summary>
        /// Example: with edit permission but search active this is false; with no search and edit
        /// permission it is true.
        /// </summary>
        public bool IsNewFolderEnabled => !IsSearchMode && CanEditAddDeleteFiles;

        public event EventHandler FocusingExplorer;

        protected BaseFileExplorerViewModel(
            INavigator navigator,
            IEventAggregator eventAggregator,
            IDragDropService dragDropService,
            ILockerPermissionManager lockerPermissionManager,
            ILockerShareEventsService lockerShareEventsService,
            IMelranexLogger logger,
            IBugsnagErrorLogger bugsnagErrorLogger)
            : base()
        {
            _navigator = navigator;
            _eventAggregator = eventAggregator;
            _dragDropService = dragDropService;
            _lockerPermissionManager = lockerPermissionManager;
            _logger = logger;
            _bugsnagErrorLogger = bugsnagErrorLogger;
            LockerShareEventsService = lockerShareEventsService;
        }

        public virtual void RefreshContainer()
        {
            // No actions needed
        }

        public virtual Task AfterActivate()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reports the item count to other screens through the aggregator, on the UI thread.
        /// </summary>
        protected Task OnItemsCountChanged(Int32 itemsCount)
        {
            return _eventAggregator.PublishOnUIThreadAsync(new FilesCountChangedMessage(itemsCount));
        }

        /// <summary>
        /// Decides the cursor effect while something is dragged over the explorer. Without edit
        /// permission every drop is refused and the event is marked handled. Drags carrying the
        /// "draggedInsideExplorer" format count as moves, and shell file drops count as copies.
        /// Anything else gets None but stays unhandled, so other handlers may still act on it.
        /// </summary>
        public void FileDragOver(System.Windows.DragEventArgs e)
        {
            if (!CanEditAddDeleteFiles)
            {
                _dragDropService.SetDragDropEffect(e, System.Windows.DragDropEffects.None);
                e.Handled = true;
                return;
            }

            if (e.Data.GetDataPresent("draggedInsideExplorer"))
            {
                _dragDropService.SetDragDropEffect(e, System.Windows.DragDropEffects.Move);
                e.Handled = true;
            }
            else if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                _dragDropService.SetDragDropEffect(e, System.Windows.DragDropEffects.Copy);
                e.Handled = true;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// The drop is passed to the drag-drop service against the navigator's current folder.
        /// Afterwards a BringToFrontMessage is published so the window comes forward once the drop
        /// finishes.
        /// </summary>
        protected async Task OnFilesFileDropped(System.Windows.DragEventArgs e)
        {
            await _dragDropService.ItemsDropped(_navigator.CurrentFolder, e);
            await _eventAggregator.PublishOnUIThreadAsync(new BringToFrontMessage(true));
        }

        public virtual bool HasRenamingItems()
        {
            return false;
        }

        public async Task ClearSelection(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a click on the bare grid area of the card view clears the selection. A click on
            // an item has a different original source, so its selection stays.
            if (e.OriginalSource is System.Windows.Controls.Grid && e.Source is CardView)
            {
                FocusingExplorer?.Invoke(this, EventArgs.Empty);
                await AllDeselected();
            }
        }

        /// <summary>
        /// Last content control found under the pointer during a mouse move. It lets a drag start
        /// even when the pointer has already slipped off the item it began on.
        /// </summary>
        private System.Windows.Controls.ContentControl _dragOriginItem;

        public void ExplorerMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Drag-out is skipped from an invalid origin, in search mode, and during rubber-band
            // selection. The remembered origin is dropped so a later drag cannot reuse it.
            if (ExplorerUIOperationsHelper.IsInValidDragOrigin(e) || _isSearchMode || _dragSelecting)
            {
                _dragOriginItem = null;
                return;
            }

            System.Windows.Controls.ContentControl originControl = GetCardViewItem(e);

            // No drag starts until the service reports that the pointer moved past its distance
            // threshold.
            if (originControl == null || !_dragDropService.CheckIfMouseMovedFarEnough(e))
            {
                return;
            }

            // Items come from the sender as a FileExplorerViewModel, leaving out those whose sync
            // status is in progress. Example: 3 selected with 1 syncing gives 2 drag items. If all
            // are syncing, or the sender is another type, nothing is dragged.
            IDragItem[] dragItems = (sender as FileExplorerViewModel)?.SelectedItems
                .Where(si => !Constants.InProgressStatus.Contains(si.SyncStatus)).Cast<IDragItem>().ToArray();

            if (dragItems is null || !dragItems.Any())
            {
                return;
            }

            // The adorner is placed on the window's root content, offset by the pointer position
            // relative to the origin item.
            _dragDropService.CreateDragDropAdorner(System.Windows.Window.GetWindow(originControl)?.Content as System.Windows.UIElement, dragItems, e.GetPosition(originControl), originControl);

            var data = _dragDropService.CreateDropData(dragItems);

            // WPF's DoDragDrop blocks until the drag ends. The cleanup below therefore runs only
            // after the drop or cancel, and it resets the distance check and adorner for the next
            // drag.
            System.Windows.DragDrop.DoDragDrop(originControl, data,
                System.Windows.DragDropEffects.Copy | System.Windows.DragDropEffects.Move);

            _dragOriginItem = null;
            _dragDropService.ResetMouseMovedFarEnough();
            _dragDropService.RemoveDragDropAdorner();
        }

        /// <summary>
        /// Finds the nearest ContentControl above the element under the pointer and remembers it.
        /// When none is found, the remembered one is used instead, and it returns null only if
        /// nothing was remembered yet.
        /// </summary>
        private System.Windows.Controls.ContentControl GetCardViewItem(System.Windows.Input.MouseEventArgs e)
        {
            var originalSource = (System.Windows.DependencyObject)e.OriginalSource;
            var originControl = VisualTreeElementsHelper.FindAncestor<System.Windows.Controls.ContentControl>(originalSource);

            if (originControl == null)
            {
                if (_dragOriginItem == null)
                {
                    return null;
                }

                originControl = _dragOriginItem;
            }
            else
            {
                _dragOriginItem = originControl;
            }

            return originControl;
        }

        /// <summary>
        /// GiveFeedback fires repeatedly during a drag, so the adorner is moved along with the
        /// pointer here.
        /// </summary>
        public void ExplorerGiveFeedback(object sender, System.Windows.GiveFeedbackEventArgs e)
        {
            _dragDropService.UpdateDragDropAdorner();
        }

        protected abstract Task AllDeselected();

        protected void OnFocusingExplorer()
        {
            FocusingExplorer?.Invoke(this, EventArgs.Empty);
        }

        private bool _dragSelecting;

        /// <summary>
        /// Begins rubber-band selection when the press lands on a bare Grid or on a Border named
        /// "borderCard" inside a GridControl. Elsewhere the rectangle is turned off so the press
        /// acts on the item normally. Nothing happens outside a GridControl.
        /// </summary>
        public virtual void StartDragToSelect(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var explorer = LayoutTreeHelper.GetVisualParents(e.OriginalSource as System.Windows.DependencyObject)
                .OfType<GridControl>()
                .FirstOrDefault();
            if (explorer == null)
            {
                return;
            }

            if (e.OriginalSource is System.Windows.Controls.Grid || e.OriginalSource is System.Windows.Controls.Border b && b.Name == "borderCard")
            {
                _dragSelecting = true;

                // Holding Shift or Control alone keeps the existing selection, so the rectangle
                // adds to it.
                if (!AreModifiersHeld())
                {
                    // Clear selection
                    explorer.SelectedItems.Clear();
                    explorer.CurrentItem = null;
                }

                explorer.View.ShowSelectionRectangle = true;
            }
            else
            {
                explorer.View.ShowSelectionRectangle = false;
            }
        }

        public void EndDragToSelect(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The flag is cleared first so drag-out in ExplorerMouseMove resumes even if the grid
            // handling below throws.
            _dragSelecting = false;
            var explorer = LayoutTreeHelper.GetVisualParents(e.OriginalSource as System.Windows.DependencyObject)
                .OfType<GridControl>()
                .FirstOrDefault();
            try
            {
                explorer.View.ShowSelectionRectangle = false;
                // After a rectangle selection with no current item, the last selected item becomes
                // current. Any exception here is logged to both loggers and not rethrown.
                if (explorer.SelectedItems.Count > 0 && explorer.CurrentItem == null)
                {
                    explorer.CurrentItem = explorer.SelectedItems?[explorer.SelectedItems.Count - 1];
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Unselecting a file failed.", exception);
                _bugsnagErrorLogger.Error(exception);
            }
        }

        /// <summary>
        /// Modifiers are compared for equality, so Ctrl+Shift together, or either key combined with
        /// Alt, does not count as held.
        /// </summary>
        bool AreModifiersHeld()
        {
            return System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift ||
                   System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control;
        }

        /// <summary>
        /// A newly mounted locker path re-reads permissions and always leaves the trash-bin view.
        /// Overrides should call this base version.
        /// </summary>
        protected virtual Task OnMountedLockerPathChanged(Locker locker, ILockerContainer lockerContainer)
        {
            SetPermissionProperties();
            IsTrashBinSelected = false;
            return Task.CompletedTask;
        }

        protected virtual Task SearchModeChanged(bool isSearchMode)
        {
            IsSearchMode = isSearchMode;
            return Task.CompletedTask;
        }

        public async Task HandleAsync(SearchModeChangedMessage message, CancellationToken cancellationToken)
        {
            await SearchModeChanged(message.IsSearchMode);
        }

        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            return OnMountedLockerPathChanged(message.Locker, message.LockerContainer);
        }

        /// <summary>
        /// Only a mounted-locker-path message sets this back to false.
        /// </summary>
        public Task HandleAsync(TrashBinSelectedMessage message, CancellationToken cancellationToken)
        {
            IsTrashBinSelected = true;

            return Task.CompletedTask;
        }

        public Task HandleAsync(CurrentLockerPermissionsClearedMessage message, CancellationToken cancellationToken)
        {
            SetPermissionProperties();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Both setters raise change notifications, and subclass overrides of CanEditAddDeleteFiles
        /// can add further ones.
        /// </summary>
        private void SetPermissionProperties()
        {
            CanEditAddDeleteFiles = _lockerPermissionManager.CanEditAddDeleteFiles();
            CanHandleOwnerAccess = _lockerPermissionManager.CanHandleOwnerAccess();
        }
    }
}
