/*
 * Drives the locker file browser: it holds the current folder's items and the user's selection,
 * handles mouse, keyboard and drag-drop input, and passes file operations (open, rename, cut,
 * copy, paste, delete, offload, share) to injected command handlers. Navigation and search
 * messages make it obtain a LockerContentsCollection from the locker contents service, retrying
 * with backoff, swap it into Items and dispose the previous one. Collection and selection changes
 * go through SyncItemsCollections, which mirrors selection onto items, raises dependent flags and
 * updates the right sidebar. Columns, sort direction and view mode are loaded from and saved to
 * user settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.Wrappers;
using EvriLix.Data;
using EvriLix.Data.Client;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Events;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Models;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Lockers.Events;
using EvriLix.Data.Models;
using EvriLix.FileExplorer.Clipboard.Abstract;
using EvriLix.FileExplorer.CommandHandlers.Abstract;
using EvriLix.FileExplorer.Extensions;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Services.FileAssociation;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Shared.Contracts;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.OnboardingUI.Messages;
using EvriLix.Services;
using IFeatureToggleService = EvriLix.Core.Contracts.IFeatureToggleService;
using FileImportBatchFinishedMessage = EvriLix.Data.Client.Messages.FileImportBatchFinishedMessage;
using ContainerReadyForInitializationMessage = EvriLix.Data.Client.Messages.ContainerReadyForInitializationMessage;
using AllDeselectedMessage = EvriLix.Sidebar.Messages.ViewChanges.AllDeselectedMessage;
using EvriLix.Services.ClipboardMonitoringService;
using EvriLix.Services.DragDropService;
using EvriLix.Services.GlobalMessengerService;
using EvriLix.Services.Index;
using EvriLix.Services.LockerContents;
using EvriLix.Services.LockerContents.Abstract;
using EvriLix.Services.LockerSizeUpdate;
using EvriLix.Services.Messages;
using EvriLix.Shell.Messages;
using EvriLix.Sidebar.Messages;
using EvriLix.Sidebar.Messages.ViewChanges;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Abstract;
using EvriLix.UIControls.Styles.Controls;
using EvriLix.UIControls.Interfaces;
using EvriLix.Application.Utils;
using Constants = EvriLix.Data.Defaults.Constants;
using Locker = EvriLix.Data.Lockers.Locker;
using Task = System.Threading.Tasks.Task;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// Besides being bound to the view, the class listens to many aggregator messages. Several of
    /// them are published by the class itself, such as SortingMessage and
    /// SubscribedToNewCollectionMessage, so a single user action can come back in through one of
    /// the HandleAsync methods below.
    /// </summary>
    public class FileExplorerViewModel : BaseFileExplorerViewModel,
        IFileExplorerContainer,
        IHandle<FilesAddedMessage>, IHandle<RenameRequestedMessage>, IHandle<DeleteRequestedMessage>,
        IHandle<SortingMessage>, IHandle<ViewAsMessage>,
        IHandle<ClipboardCutActionMessage>, IHandle<ClipboardCopyActionMessage>, IHandle<ClipboardPasteActionMessage>, IHandle<ClipboardContentChangedMessage>,
        IHandle<FileMoveCopyCompleteMessage>, IHandle<FileMoveCopyStartedMessage>,
        IHandle<ItemsSizeAndThumbnailsLoadedMessage>,
        IHandle<ReorderColumnDataTableMessage>,
        IHandle<SelectedItemSyncPropertiesUpdatedMessage>,
        IHandle<FileImportBatchFinishedMessage>,
        IHandle<FilesOperationDiscoveryCompletedMessage>,
        IHandle<UserSettingsLoadedMessage>,
        IHandle<UserSettingsUpdatedMessage>,
        IHandle<ItemRenamedMessage>,
        IHandle<PreviewFileFromOnboardingMessage>,
        IHandle<PathInsideLockerChanged>,
        IHandle<SearchFilterChanged>,
        IHandle<LockBeginMessage>,
        IHandle<SubscribedToNewCollectionMessage>,
        IHandle<LockerSyncChangeStartedMessage>,
        IHandle<FolderCreatedMessage>,
        IHandle<NewFolderCreatedMessage>
    {
        private readonly IFeatureToggleService _featureToggleService;

        private readonly INavigator _navigator;
        private readonly IDragDropService _dragDropService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IFileClipboardService _fileClipboardService;
        private readonly IFileCopyPasteService _fileCopyPasteService;
        private readonly IGlobalMessengerService _globalMessengerService;
        private readonly IFileImporterService _fileImporterService;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IClipboardMonitoringService _clipboardMonitoringService;
        private readonly ICurrentContainer _currentContainer;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly ILockerEventsWrapper _lockerEventsWrapper;
        private readonly ILockerSizeUpdateService _lockerSizeUpdateService;
        private readonly IOrganizationSettingsGrpcService _organizationSettingsGrpcService;
        private readonly IShareFileViaLinkEventsService _shareViaLinkEventsService;
        private bool _isSoftDeleteEnabled;
        /// <summary>
        /// Path whose contents collection is current or being fetched. It is compared
        /// case-insensitively to skip repeat navigations, and the retry loop checks it so that a
        /// stale retry stops. Search and locking set it to null so that the next navigation
        /// subscribes again.
        /// </summary>
        private string _currentSubscribedPath;
        /// <summary>
        /// Together these give at most three subscribe attempts. After the first failure it waits
        /// 1000 ms and after the second 1500 ms (1000 × 1.5). A third failure shows an error, and
        /// no further wait of 2250 ms happens.
        /// </summary>
        private const int NUM_SUBSCRIBE_RETRIES = 3;
        private const double EXP_BACKOFF_COEFFICIENT = 1.5;
        private const double INITIAL_DELAY_MILLISECONDS = 1000;

        /// <summary>
        /// Selection count seen on the previous OnSelectionChanged call, used to skip repeated
        /// multi-selection events whose count is unchanged.
        /// </summary>
        private int _oldSelectedItemsCount;
        /// <summary>
        /// Result of the last file association check on the selection, made on left mouse up.
        /// IsMultiOpenable reads it.
        /// </summary>
        private bool _isTheSameAssociation;
        private bool _isShareViaLinkEnabled;
        private bool _isGuestSharingEnabled;

        private const int LIST_VIEW_ITEMS_PER_ROW = 1;
        private const int GRID_VIEW_ITEMS_PER_ROW = 100;
        /// <summary>
        /// Stays false while ReorderDataTable rebuilds the columns table, so ColumnIndexChanged
        /// ignores the display index changes the grid raises as it regenerates its columns.
        /// </summary>
        private bool _isColumnsReordered;
        private DataTable _columnsTable;
        private FileExplorerViewMode _viewMode;
        private SortDirection _sortDirection;

        /// <summary>
        /// Drops are refused during search, because results may come from several folders, and when
        /// the user may not add files.
        /// </summary>
        public bool IsDropAllowed => !IsSearchMode && CanEditAddDeleteFiles;

        [ExcludeFromCodeCoverage]
        #region Drag n Drop methods
        public void ItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The start point is recorded first so that ItemMouseMove can later decide whether the
            // pointer has moved far enough to begin a drag.
            _dragDropService.SetDragStartPoint(e);
            // The adorner offset is measured relative to the nearest ContentControl ancestor (the
            // item card). When the click is not inside a card the origin stays as it was.
            var parent = VisualTreeElementsHelper.FindAncestor<ContentControl>((DependencyObject)e.OriginalSource);
            if (parent == null)
                return;
            _dragDropService.SetAdornerOriginPoint(e.GetPosition(parent));
        }

        [ExcludeFromCodeCoverage]
        public void ClearStartPoint(object sender, MouseButtonEventArgs e)
        {
            // Resetting both points stops a later mouse move from starting a drag that belongs to
            // a click already released.
            _dragDropService.SetDragStartPoint(null);
            _dragDropService.ClearAdornerOriginPoint();
        }

        [ExcludeFromCodeCoverage]
        public void ItemMouseMove(object sender, MouseEventArgs e)
        {
            _dragDropService.CheckIfMouseMovedFarEnough(e);
        }

        [ExcludeFromCodeCoverage]
        public void DraggedOver(CardData dropTarget, DragEventArgs e)
        {
            // DraggedOver and ItemDragEnter share SetDropTarget, so hovering and entering an item
            // check its validity in the same way.
            SetDropTarget(dropTarget.Row as FileExplorerItem, e);
        }

        [ExcludeFromCodeCoverage]
        public void ItemDragEnter(CardData dropTarget, DragEventArgs e)
        {
            SetDropTarget(dropTarget.Row as FileExplorerItem, e);
        }

        [ExcludeFromCodeCoverage]
        private void SetDropTarget(FileExplorerItem dropTarget, DragEventArgs e)
        {
            // Items that are not FileExplorerItem rows are ignored, and the event then keeps the
            // effects the drag-drop service set.
            if (dropTarget == null)
                return;

            // The item's IsDropTarget flag follows the validity check, so the highlight only shows
            // on items that can take the drop. When the check fails, the effect is set to None and
            // the event is marked handled so no parent allows the drop.
            dropTarget.IsDropTarget = IsDropLocationValid(dropTarget, e);
            if (!dropTarget.IsDropTarget)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // Window still gets the event. It needs to be handled to only allow hovered items as targets.
            _dragDropService.SetDragDropEffect(e, DragDropEffects.Move);
        }

        [ExcludeFromCodeCoverage]
        public void ItemDragLeave(CardData dropTarget, DragEventArgs e)
        {
            if (dropTarget.Row is FileExplorerItem item)
                _dragDropService.ClearItemDropTarget(item, e);
        }

        /// <summary>
        /// A drop is valid only outside search mode, when the drag-drop service accepts both the
        /// drag source and the hovered item as a target for the dragged data.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private bool IsDropLocationValid(IDropTargetItem dropTarget, DragEventArgs e) => !IsSearchMode && _dragDropService.IsDropSourceValid(e) && _dragDropService.IsDropTargetValid(dropTarget, e.Data);

        [ExcludeFromCodeCoverage]
        public void Dropped(CardData dropTarget, DragEventArgs e)
        {
            // Only container items, such as folders, accept dropped items, and the validity check
            // runs again at drop time because the state may have changed since the hover.
            if (dropTarget.Row is FileExplorerItem item &&
                item.Item.IsContainer &&
                IsDropLocationValid(item, e))
            {
                _dragDropService.ItemsDropped(item, e);
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task FileDropped(object sender, DragEventArgs e)
        {
            // Drops on the explorer background go to the base class handler. Item drops go through
            // Dropped.
            await OnFilesFileDropped(e);
        }

        [ExcludeFromCodeCoverage]
        public override async void StartDragToSelect(object sender, MouseButtonEventArgs e)
        {
            // A click inside the rename text box, found by its internal WPF type name, is left to
            // the text box so the caret can be placed. Any other click first submits a pending
            // rename and then starts the rubber-band selection.
            if (e.OriginalSource.GetType().FullName == "System.Windows.Controls.TextBoxView" && IsRenameEnabled == true)
            {
                return;
            }

            var itemToRename = SelectedItems.FirstOrDefault(x => x.Renaming);
            if (itemToRename != null)
            {
                await _explorerItemRenameCommandHandler.SubmitRename(itemToRename, Items);
            }

            base.StartDragToSelect(sender, e);
        }
        #endregion

        #region fileOperations

        public bool IsSoftDeleteEnabled
        {
            get => _isSoftDeleteEnabled;
            set => Set(ref _isSoftDeleteEnabled, value);
        }

        /// <summary>
        /// True only when every selected item is outside the in-progress sync statuses, files may
        /// be edited and no move or copy is running. A null selection yields false.
        /// </summary>
        public bool IsDeleteEnabled => SelectedItems?.All(si => !((IList)Constants.InProgressStatus).Contains(si.SyncStatus)) == true && CanEditAddDeleteFiles && _isMovingFiles == false;

        /// <summary>
        /// Uses the same conditions as IsDeleteEnabled. Raised again by IsMovingFiles,
        /// CanEditAddDeleteFiles and UpdateSelectionSyncSettings.
        /// </summary>
        public bool IsRenameEnabled => _isMovingFiles == false && SelectedItems?.All(si => !Constants.InProgressStatus.Contains(si.SyncStatus)) == true && CanEditAddDeleteFiles;

        /// <summary>
        /// Paste needs content either from the internal copy-paste service or from a file drop list
        /// on the system clipboard. It is also refused in search mode, when an offloaded item is
        /// selected, or without edit rights.
        /// </summary>
        public bool IsPasteEnabled => (_fileCopyPasteService.CanPaste() || _clipboard.ContainsFileDropList())
            && !IsSearchMode
            && !IsOffloadSelected
            && CanEditAddDeleteFiles;

        private void InitializeFileOperations()
        {
            // Soft delete (moving to the trash bin) applies only to cloud lockers and only while
            // the trash bin feature is on. OnMountedLockerPathChanged repeats this check when the
            // locker changes.
            this.IsSoftDeleteEnabled = _isTrashBinEnabled && _locker.IsCloudLocker();
        }

        private async Task AfterActivateFileOperations()
        {
            // Announces clipboard files present before activation, so that paste availability and
            // item fading are correct as soon as the view appears.
            if (_clipboard.ContainsFileDropList())
            {
                await _eventAggregator.PublishOnUIThreadAsync(new ClipboardContentChangedMessage(true));
            }

            if (IsSearchMode)
            {
                // On reactivation in search mode the result count is published again from the
                // items already loaded.
                await _eventAggregator.PublishOnUIThreadAsync(new SearchFoundItemsChangedMessage(Items.Count));
            }
        }

        /// <summary>
        /// Publishes a FilesShownMessage for each card once it has its row. The card may load
        /// before its row is set, so the handler waits for a Row property change and detaches that
        /// handler when the card unloads.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void CardLoaded(ContentControl card, CardData data)
        {
            // Sometimes the RowData is not loaded, so listen for it.
            void OnRowLoaded(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName != "Row" || !(sender is CardData cardData))
                    return;

                if (cardData.Row is FileExplorerItem row)
                    PublishOnIdle(card, row.NameWithExtension);
            }
            data.PropertyChanged += OnRowLoaded;
            void OnUnloaded(object o, RoutedEventArgs args)
            {
                data.PropertyChanged -= OnRowLoaded;
            }

            card.Unloaded += OnUnloaded;

            if (data.Row is FileExplorerItem item)
                PublishOnIdle(card, item.NameWithExtension);
        }

        [ExcludeFromCodeCoverage]
        private void PublishOnIdle(ContentControl card, string name)
        {
            // Publishing runs at ApplicationIdle priority, after layout and render work, so
            // receivers get a card that has been laid out. The card and name are passed as
            // arguments rather than captured.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<ContentControl, string>((c, n) =>
            {
                _eventAggregator.PublishOnCurrentThreadAsync(new FilesShownMessage(FrameworkElementWrapper.Wrap(c), n));
            }), DispatcherPriority.ApplicationIdle, card, name);
        }
        #endregion
        #region buttonsUI

        public void MenuOpened(object sender, EventArgs e)
        {
            // Opening a context menu ends any rename in progress, and the drag-drop service is
            // told a menu is open so mouse moves on it do not start a drag.
            ForceCancelRename();
            _dragDropService.SetContextMenuStatus(true);
        }

        public void MenuClosed(object sender, EventArgs e)
        {
            _dragDropService.SetContextMenuStatus(false);
        }

        /// <summary>
        /// Renaming needs edit rights, no running move and exactly one selected item.
        /// </summary>
        public void InitiateRename()
        {
            if (!CanEditAddDeleteFiles || _isMovingFiles) return;

            var itemsToRename = SelectedItems;
            if (itemsToRename.Count != 1)
            {
                return;
            }

            // If item doesn't exist and the sync state is not moved to cloud then refresh view. Otherwise user will run into access denied exception
            if (itemsToRename.Any(i => !i.Item.Exists() && i.SyncStatus != FileStatus.MovedToCloud))
            {
                // The refresh replaces the rename. Items that are MovedToCloud are expected to
                // have no local copy, so they may be renamed even though they do not exist on
                // disk.
                RefreshContainer();
            }
            else
            {
                _explorerItemRenameCommandHandler.StartRename(itemsToRename[0]);
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task SubmitRename(CardData sender)
        {
            if (sender.Row is FileExplorerItem item)
            {
                await _explorerItemRenameCommandHandler.SubmitRename(item, Items);
            }
        }

        [ExcludeFromCodeCoverage]
        public void CancelRename(CardData sender)
        {
            if (sender.Row is FileExplorerItem item)
            {
                _explorerItemRenameCommandHandler.CancelRename(item);
            }
        }

        public void ForceCancelRename()
        {
            // Every item is passed to the rename handler, whether or not it is currently renaming.
            for (var i = 0; i < Items.Count; i++)
            {
                _explorerItemRenameCommandHandler.CancelRename(Items[i]);
            }
        }

        public override bool HasRenamingItems()
        {
            return Items.Any(x => x.Renaming);
        }

        /// <summary>
        /// Enables keyboard shortcut functionality into the Explorer.
        /// If this action is realized with the shortcut, the event of keyboard pressing will surpass
        /// the 'renaming process' with the new name for the file/folder.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [ExcludeFromCodeCoverage]
        public async Task FileExplorerHotkeyPressed(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.A when Keyboard.Modifiers == ModifierKeys.Control: // The CTRL+A shortcut means an action of select all items.
                    {
                        // Ctrl+A is ignored while an item is being renamed, so the text box can
                        // use it to select its own text.
                        if (Items.Any(x => x.Renaming)) return;
                        e.Handled = true;
                        // BeginUpdate and EndUpdate group the clear and the add-range into one
                        // collection notification instead of one per item. HandleSelection then
                        // updates the sidebar for the new selection.
                        SelectedItems.BeginUpdate();
                        SelectedItems.Clear();
                        SelectedItems.AddRange(Items);
                        SelectedItems.EndUpdate();
                        await HandleSelection();
                        break;
                    }
                case Key.F5 when !IsSearchMode:
                    RefreshContainer();
                    break;
                case Key.Return:
                    await HandleOpen();
                    break;
                case Key.Escape:
                    // Escape clears the selection, cancels renames and, outside search, reloads
                    // the current folder. Search results are left alone because a refresh would
                    // leave the search view.
                    ClearSelectedItems();
                    ForceCancelRename();
                    if (!IsSearchMode)
                    {
                        RefreshContainer();
                    }
                    break;
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    // Delete is ignored while a selected item is being renamed, so the key edits
                    // the text. IsSoftDeleteEnabled decides between moving to the trash and
                    // deleting.
                    if (SelectedItems.Any(i => i.Renaming)) return;
                    if (IsSoftDeleteEnabled)
                        await SoftDelete();
                    else
                        await Delete();

                    e.Handled = true;
                    break;
                case Key.F2:
                    if (IsRenameEnabled)
                        InitiateRename();
                    // F2 is marked handled even when renaming is not allowed.
                    e.Handled = true;
                    break;
            }
        }

        [ExcludeFromCodeCoverage]
        public async Task Enter(CardData item, MouseEventArgs e)
        {
            try
            {
                // Exceptions from opening are logged and not rethrown. The mouse event is marked
                // handled only when opening succeeded.
                if (await Enter(item.Row as FileExplorerItem) == FileActionStatus.Success)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to open file/folder", ex);
            }
        }

        public async Task<FileActionStatus> Enter(FileExplorerItem explorerItem)
        {
            Guard.NotNull(explorerItem, nameof(explorerItem));
            // Opening an item counts as the onboarding "Edit" step and closes any onboarding popup
            // before the file opens.
            _onboardingEvents.OnboardingPopupActionDone("Edit");
            await _eventAggregator.PublishOnUIThreadAsync(new CloseOnboardingPopupMessage());
            if (!explorerItem.Item.IsContainer)
            {
                // The read-only warning appears only for files. Folders are opened without it.
                await HandleReadonlyPopup();
            }

            var result = await _explorerItemOpeningCommandHandler.OpenFile(explorerItem);
            // The selection is cleared whatever the outcome. On failure the current folder goes
            // through UpdateItems again, which checks its path against the mounted volume and
            // updates the locker id.
            ClearSelectedItems();

            if (result == FileActionStatus.Failure)
            {
                await UpdateItems(_navigator.CurrentFolder);
            }

            await _eventAggregator.PublishOnUIThreadAsync(new FilePreviewedMessage());
            return result;
        }

        /// <summary>
        /// Opens several items in sequence after a single read-only warning. Each failed open makes
        /// the current folder go through UpdateItems once more.
        /// </summary>
        private async Task EnterMany(FileExplorerItem[] vms)
        {
            await HandleReadonlyPopup();

            foreach (var item in vms)
            {
                if (await _explorerItemOpeningCommandHandler.OpenFile(item) == FileActionStatus.Failure)
                {
                    await UpdateItems(_navigator.CurrentFolder);
                }
            }

            ClearSelectedItems();
        }

        public async Task HandleOpen()
        {
            FileExplorerItem[] items = SelectedItems.ToArray();
            // Nothing opens when the selection is empty or any selected item is renaming, so Enter
            // submits the rename instead of opening.
            if (items.Length == 0 || items.Any(item => item.Renaming))
            {
                return;
            }

            if (items.Length == 1)
            {
                await Enter(items.First());
                return;
            }

            // Several items open together only if the file association service reports they share
            // the same association. Otherwise the request is dropped without a message.
            if (!await _fileAssociationService.CheckIfFilesHaveTheSameAssociation(items.SelectToArray(i => i.Item)))
            {
                return;
            }

            await EnterMany(items);
        }
        #endregion
        #region contextMenuActions
        public async Task OpenWith()
        {
            // The read-only warning is shown before the selection count is checked, so it can
            // appear even when nothing opens.
            await HandleReadonlyPopup();

            var items = SelectedItems;
            if (items.Count != 1)
            {
                return;
            }

            await _explorerItemOpeningCommandHandler.OpenFileWith(items[0]);
        }

        /// <summary>
        /// Returns true when an operation must not run: the view is inactive, or a selected item is
        /// renaming or has a status in OperationsDeniedIncludeMixed. Cut and Copy return early on
        /// true.
        /// </summary>
        private bool CanOperateOnSelectedFiles()
        {
            return !IsActive ||
                   SelectedItems.Any(i => i.Renaming || Constants.OperationsDeniedIncludeMixed.Contains(i.SyncStatus));
        }

        /// <summary>
        /// Returns true when pasting must not run: the view is inactive or a selected item is being
        /// renamed.
        /// </summary>
        private bool CanPasteFiles()
        {
            return !IsActive || SelectedItems.Any(i => i.Renaming);
        }

        public async Task Cut()
        {
            if (!CanEditAddDeleteFiles || CanOperateOnSelectedFiles())
            {
                return;
            }

            // The clipboard handler works on the underlying file structure items, and the locker
            // container is passed along with them.
            var items = SelectedItems.SelectToArray(i => i.Item);
            await _fileExplorerClipboardCommandHandler.Cut(items, _lockerContainer);
        }

        public async Task Copy()
        {
            if (CanOperateOnSelectedFiles())
            {
                return;
            }

            var items = SelectedItems.SelectToArray(i => i.Item);
            await _fileExplorerClipboardCommandHandler.Copy(items, _lockerContainer);
        }

        public async Task Paste()
        {
            if (!CanEditAddDeleteFiles || CanPasteFiles())
            {
                return;
            }

            // The moving flag stays set while the paste runs, so rename and delete stay disabled.
            // The finally block resets it and clears the selection even if the paste throws, and
            // the exception is only logged as a warning.
            _isMovingFiles = true;

            try
            {
                await _fileExplorerClipboardCommandHandler.Paste(_navigator.CurrentFolder);
            }
            catch (Exception ex)
            {
                _logger.Warning("Error while handling paste operation.", ex);
            }
            finally
            {
                _isMovingFiles = false;
                SelectedItems.Clear();
            }
        }

        public async Task Delete()
        {
            if (!CanEditAddDeleteFiles || IsMovingFiles || SelectedItems.Count == 0)
            {
                return;
            }

            // The handler returns the items it actually deleted, which may be fewer than those
            // selected. Only those are removed from the collection, and only when Items is a
            // LockerContentsCollection.
            var deletedItems = await _explorerItemDeleteCommandHandler.Delete(SelectedItems.ToArray());
            SelectedItems.Clear();

            if (deletedItems.Length != 0)
            {
                (Items as LockerContentsCollection)?.RemoveRange(deletedItems);
            }

            // Once the selection is cleared, HandleSelection normally publishes
            // AllDeselectedMessage, which resets the sidebar, unless the current folder's volume
            // is gone.
            await UpdateLockerSize();
            await HandleSelection();
        }

        public async Task SoftDelete()
        {
            if (!CanEditAddDeleteFiles || IsMovingFiles || SelectedItems.Count == 0)
            {
                return;
            }
            // Works like Delete, but the handler moves the items to the trash bin.
            var deletedItems = await _explorerItemDeleteCommandHandler.SoftDelete(SelectedItems.ToArray());
            SelectedItems.Clear();

            if (deletedItems.Length != 0)
            {
                (Items as LockerContentsCollection)?.RemoveRange(deletedItems);
            }

            await UpdateLockerSize();
            await HandleSelection();
        }

        public async Task Decrypt(bool original)
        {
            // All selected items are passed with the file menu as analytics source. The flag is
            // passed on unchanged.
            await _fileImporterService.Decrypt(SelectedItems.Select(item => item.Item).ToList(), original, AnalyticsCustomDim.FileMenuSource);
        }

        public async Task MakeLocal()
        {
            await _explorerItemOnloadOffloadCommandHandler.MakeLocal(SelectedItems.ToArray());

            // Statuses are set right away to Download for MakeLocal or Upload for Offload, so the
            // UI shows progress before sync messages arrive. UpdateSelectionSyncSettings then
            // re-raises the dependent flags.
            UpdateSelectedSyncState(FileStatus.Download);
            await UpdateRightSidebar();
        }

        public async Task Offload()
        {
            await _explorerItemOnloadOffloadCommandHandler.MakeOffloaded(SelectedItems.ToArray());

            UpdateSelectedSyncState(FileStatus.Upload);
            await UpdateRightSidebar();
        }

        public async Task ShowInFolder()
        {
            var items = SelectedItems;
            if (items.Count == 0)
            {
                return;
            }

            // With several items selected, only the first is shown in its folder.
            var item = items.First();
            await _explorerItemOpeningCommandHandler.ShowInFolder(item);
        }

        public async Task CreateNewFolder()
        {
            await _explorerItemCreateNewCommandHandler.CreateNewFolder(_locker.LockerId, Items);
        }

        /// <summary>
        /// Runs for move or copy completions that target this locker. It turns off the moving flag,
        /// clears the selection, refreshes the locker size and broadcasts the new moving state.
        /// </summary>
        private async Task OnFilesMovedCopied(FileMoveCopyCompleteMessage message)
        {
            if (message.TargetLockers.All(l => l != LockerId))
                return;

            IsMovingFiles = false;
            SelectedItems.Clear();
            await UpdateLockerSize();

            await _eventAggregator.PublishOnUIThreadAsync(new FileMoveCopyChangedMessage(IsMovingFiles));
        }

        #endregion

        #region View

        public override void RefreshContainer()
        {
            // The update runs through TaskRunner with the navigator's current folder, so the
            // caller does not wait.
            TaskRunner.Run(UpdateItems, _navigator.CurrentFolder);
        }

        /// <summary>
        /// Handles a null folder by doing nothing. A blank path empties the list, reports zero
        /// items and refreshes the locker size. A path that is not on the mounted container's
        /// volume publishes OperationVolumeDoesNotExistMessage. Otherwise it caches the locker id
        /// for the path and asks the navigator to check its stacks.
        /// </summary>
        private async Task UpdateItems(FileStructureItem folder)
        {
            if (folder == null)
                return;
            if (string.IsNullOrWhiteSpace(folder.Path))
            {
                Items.Clear();
                await OnItemsCountChanged(0);
                await UpdateLockerSize();
                return;
            }
            if (_currentContainer.HasValue && !_fileSystem.IsFilePathValidForItsVolume(folder.Path, _currentContainer.Value.DecryptedPath))
            {
                await _eventAggregator.PublishOnUIThreadAsync(new OperationVolumeDoesNotExistMessage());
                return;
            }

            UpdateLockerId(folder.Path);
            _navigator.CheckStacks();
        }

        private async Task HandleReadonlyPopup()
        {
            // The warning is shown only for read-only access, and only while the user setting for
            // read-only warnings is on.
            if (CanEditAddDeleteFiles || !_userSettingsManager.GetWarnBeforeOpeningReadonlyLocker())
                return;

            await _lockerDialogService.ShowReadonlyWarning();
        }

        protected async Task NavigateWithNewFileIndex(string newPath)
        {
            // We should only subscribe to new collections if the path has actually changed.
            if (_currentSubscribedPath != null && _currentSubscribedPath.EqualsIgnoringCaseInvariantCulture(newPath))
                return;

            // The path is stored before the subscription starts, so the retry loop can notice if
            // the user navigates elsewhere in the meantime.
            _currentSubscribedPath = newPath;
            await TryGetNewSubscriptionAndDisposeOldCollection(newPath);
        }

        protected async Task SearchWithNewFileIndex(Filter filter)
        {
            if (!filter.IsSearchMode)
                return;

            // Clearing the subscribed path makes the next navigation, even to the same folder,
            // subscribe again instead of being skipped as a repeat.
            _currentSubscribedPath = null;
            await InitializeNewSearchAndDisposeOldCollection(filter.FolderPath, filter.SearchCriteria);

            // Explicitly let everyone know we're in a search mode.
            await _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(isSearchMode: true));
        }

        protected override async Task SearchModeChanged(bool isSearchMode)
        {
            await base.SearchModeChanged(isSearchMode);


            // Leaving search mode subscribes to the current folder again, which replaces the
            // search results with a live folder collection. Entering search mode does nothing here
            // because SearchWithNewFileIndex loads the results.
            if (_navigator.CurrentFolder?.Path is null || isSearchMode)
                return;

            await NavigateWithNewFileIndex(_navigator.CurrentFolder.Path);
        }

        private void DisposeOfOldCollection(LockerContentsCollection contentsCollection)
        {
            if (contentsCollection == null)
                return;

            // The handler is detached before disposal, so events raised during or after disposal
            // do not reach OnLockerContentsCollectionChanged.
            contentsCollection.CollectionChanged -= OnLockerContentsCollectionChanged;
            contentsCollection.Dispose();
        }

        private async Task TryGetNewSubscriptionAndDisposeOldCollection(string newPath)
        {
            // Paths outside the mounted container, or used while no container is mounted, end here
            // silently without a retry.
            if (!ValidateAndParseLockerNavigationPath(newPath, out var locker, out var mountPath, out var relativePath))
                return;

            await TryGetNewSubscriptionAndDisposeOldCollection(newPath, locker, mountPath, relativePath, 1, INITIAL_DELAY_MILLISECONDS);
        }

        private async Task TryGetNewSubscriptionAndDisposeOldCollection(string newPath, Locker locker, string mountPath, string relativePath, int tryNum, double delayMs)
        {
            _logger.Debug($"Initializing new subscription for path `{newPath}`");

            // Each attempt, including retries after a delay, stops when the subscribed path has
            // changed, so a late result never replaces the collection of a newer navigation.
            if (newPath != _currentSubscribedPath)
            {
                _logger.Debug($"User appears to have navigated away from the path we are trying to subscribe. Current path: `{_currentSubscribedPath}`; subscribe path: `{newPath}`.");
                return;
            }

            var result = await _lockerContentsService.ObserveLockerPath(locker.LockerId, mountPath, relativePath);
            if (result.Success)
            {
                // On success the new collection is bound before the
                // SubscribedToNewCollectionMessage goes out. That handler reapplies the current
                // sort to the new items, and the busy indicator is then cleared.
                await InitializeNewSubscriptionAndDisposeOldCollection(result.Value, newPath);
                await _eventAggregator.PublishOnUIThreadAsync(new SubscribedToNewCollectionMessage());
                await _eventAggregator.PublishOnUIThreadAsync(new BusyStateMessage(false));
                return;
            }

            if (tryNum >= NUM_SUBSCRIBE_RETRIES)
            {
                _logger.Error($"Unable to subscribe to the new path `{relativePath}` for Locker `{locker.LockerId}` in {tryNum} attempts. Error: `{result.Error}`");
                _messageDialogService.ShowErrorMessage("Unable to subscribe to the new path.");
                await _eventAggregator.PublishOnUIThreadAsync(new BusyStateMessage(false));
                return;
            }

            _logger.Warning($"Failed to new subscription for path `{newPath}` on attempt #{tryNum}...");
            // Each retry waits the current delay and then multiplies it by 1.5 for the next
            // attempt, counting tries from 1.
            await Task.Delay((int)delayMs);
            await TryGetNewSubscriptionAndDisposeOldCollection(newPath, locker, mountPath, relativePath, tryNum + 1, delayMs * EXP_BACKOFF_COEFFICIENT);
        }

        private async Task InitializeNewSubscriptionAndDisposeOldCollection(LockerContentsCollection newCollection, string newPath)
        {
            // The old collection is returned by the swap and disposed only after Items points to
            // the new one, so the view is not left bound to a disposed collection.
            var oldCollection = await UpdateItems(newCollection, newPath);

            DisposeOfOldCollection(oldCollection);
        }

        /// <summary>
        /// Used when locking begins. Selection is cleared before the current collection is unhooked
        /// and disposed. Items itself keeps the disposed collection until the next subscription.
        /// </summary>
        private void UnsubscribeFromCurrentPath()
        {
            var oldCollection = Items as LockerContentsCollection;
            SelectedItems.Clear();
            DisposeOfOldCollection(oldCollection);
        }

        private async Task InitializeNewSearchAndDisposeOldCollection(string newPath, string filter)
        {
            _logger.Debug($"Initializing new search for path `{newPath}`, filter `{filter}`.");

            // The search uses the same mount path check as navigation. When it fails, the search
            // is dropped without an error message.
            if (!ValidateAndParseLockerNavigationPath(newPath, out var locker, out var relativePath, out _))
                return;

            var searchResult = await _lockerContentsService.SearchLockerPath(locker.LockerId, relativePath, filter);
            if (!searchResult.Success)
            {
                _logger.Error($"Unable to retrieve search results for Locker `{locker.LockerId}` with filter `{filter}`. Error: `{searchResult.Error}`");
                _messageDialogService.ShowErrorMessage("Unable to retrieve search results.");
                await _eventAggregator.PublishOnUIThreadAsync(new BusyStateMessage(false));
                return;
            }

            // The result count is published before the items are swapped in.
            await _eventAggregator.PublishOnUIThreadAsync(new SearchFoundItemsChangedMessage(searchResult.Value.Count));

            var oldCollection = await UpdateItems(searchResult.Value);

            // You don't need to subscribe to searching collection, new one is fabricated each time.
            DisposeOfOldCollection(oldCollection);
        }

        /// <summary>
        /// Attempt to retrieve the name of the locker for the specified path.
        /// </summary>
        private bool ValidateAndParseLockerNavigationPath(string newPath, out Data.Lockers.Locker locker, out string mountPath, out string relativePath)
        {
            // All outputs start as null so every false return leaves them null. It returns true
            // only when a container with a decrypted mount path is present and the new path starts
            // with that mount path, ignoring case.
            locker = null;
            mountPath = null;
            relativePath = null;

            if (!(_currentContainer.HasValue && !string.IsNullOrEmpty(_currentContainer.Value?.DecryptedPath)))
                return false;

            var container = _currentContainer.Value;
            locker = _currentContainer.GetLocker();
            mountPath = container.DecryptedPath;

            if (!newPath.StartsWithInvariantCultureIgnoreCase(mountPath))
            {
                _logger.Debug($"Invalid navigator path: `{newPath}`. Current mount path: `{mountPath}`. Current locker: `{locker.LockerId}`.");
                return false;
            }

            // For example, with mount path D:\Vault and new path D:\Vault\Docs\A, the relative
            // path is Docs\A.
            relativePath = IO.GetRelativePath(mountPath, newPath);
            return true;
        }
        /// <summary>
        /// Subscribes to change events and records the path before the swap, so changes raised
        /// right after the swap are already handled.
        /// </summary>
        private async Task<LockerContentsCollection> UpdateItems(LockerContentsCollection contentsCollection, string subscribedPath)
        {
            SubscribeToCollectionChanged(contentsCollection);
            _currentSubscribedPath = subscribedPath;
            return await UpdateItems(contentsCollection);
        }

        private async Task<LockerContentsCollection> UpdateItems(LockerContentsCollection contentsCollection)
        {
            // The selection is cleared before the swap because it holds items from the old
            // collection. The caller receives the old collection, or null when Items was not a
            // LockerContentsCollection, so that it can dispose it.
            var oldItems = Items as LockerContentsCollection;
            SelectedItems.Clear();
            Items = contentsCollection;
            await OnItemsCountChanged(contentsCollection.Count);
            await _eventAggregator.PublishOnUIThreadAsync(new BusyStateMessage(false));
            return oldItems;
        }

        private void SubscribeToCollectionChanged(INotifyCollectionChanged collection)
        {
            collection.CollectionChanged += OnLockerContentsCollectionChanged;
        }

        /// <summary>
        /// Runs for each change in the bound collection. The selection is cleared unless an item is
        /// being renamed, so a rename survives updates. SyncItemsCollections then mirrors selection
        /// and refreshes the sidebar, and the count is reported. Any exception is caught here.
        /// </summary>
        private async void OnLockerContentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            try
            {
                if (sender is not LockerContentsCollection contentsCollection)
                    return;

                if (!Items.Any(x => x.Renaming))
                {
                    ClearSelectedItems();
                }

                await SyncItemsCollections();
                await OnItemsCountChanged(contentsCollection.Count);
            }
            catch
            {
            }
        }

        public Task HandleAsync(ItemRenamedMessage message, CancellationToken cancellationToken)
        {
            // After a rename the selection is reduced to the renamed item, and
            // SyncItemsCollections updates its IsSelected flag and the sidebar.
            SelectedItems.Clear();
            SelectedItems.Add(message.RenamedItem);
            return SyncItemsCollections();
        }

        public Task HandleAsync(FolderCreatedMessage message, CancellationToken cancellationToken)
        {
            // The new folder is looked up by its full name in the loaded items. If the collection
            // has not received it yet, nothing happens.
            var newFolder = Items.FirstOrDefault(x => x.NameWithExtension == message.FolderName);
            if (newFolder is null)
            {
                return Task.CompletedTask;
            }

            newFolder.IsSelected = true;
            SelectedItems.Add(newFolder);
            // The flag is set by NewFolderCreatedMessage and used up here, so only a folder made
            // by the new-folder command enters rename mode, and only once.
            if (_enableRenameForNewFolder)
            {
                // Doing renaming only after UI is refreshed. Otherwise the name of the new folder might be behind the textbox for renaming
                newFolder.SetRenaming(true);
                _enableRenameForNewFolder = false;
            }

            // The returned task is not awaited, so the sidebar update finishes after this handler
            // returns.
            HandleSelection();

            return Task.CompletedTask;
        }
        #endregion

        #region EventHandlers
        /// <summary> Start renaming if one item is selected.</summary>
        public Task HandleAsync(RenameRequestedMessage message, CancellationToken cancellationToken)
        {
            InitiateRename();
            return Task.CompletedTask;
        }

        public Task HandleAsync(FilesAddedMessage message, CancellationToken cancellationToken)
        {
            OnFilesAddedMessage(message);

            return Task.CompletedTask;
        }

        public Task HandleAsync(DeleteRequestedMessage message, CancellationToken cancellationToken)
        {
            // Which delete runs depends on whether soft delete is enabled for the current locker.
            return IsSoftDeleteEnabled ? SoftDelete() : Delete();
        }

        /// <summary>
        /// Custom Sort Handler for Listview Binded columns.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task HandleAsync(SortingMessage message, CancellationToken cancellationToken)
        {
            // The message carries only a direction. It is applied to the column currently sorted,
            // or to the first column when none is sorted, and an empty column list ignores the
            // message.
            var columnToSort = Columns.FirstOrDefault(c => c.Sorting != SortDirection.None) ?? Columns.FirstOrDefault();
            if (columnToSort is null)
            {
                return Task.CompletedTask;
            }

            UpdateSortDirection(message.Direction, columnToSort);

            return Task.CompletedTask;
        }

        public Task HandleAsync(ViewAsMessage message, CancellationToken cancellationToken)
        {
            // The mode change comes before the analytics event, which records the mode together
            // with whether the locker is a cloud locker.
            ViewAs(message.ViewMode);
            _lockerEventsWrapper.SendViewModeSelectionToAnalytics(IsCloudLocker, message.ViewMode);

            return Task.CompletedTask;
        }

        public Task HandleAsync(ClipboardCutActionMessage message, CancellationToken cancellationToken)
        {
            return Cut();
        }

        public Task HandleAsync(ClipboardCopyActionMessage message, CancellationToken cancellationToken)
        {
            return Copy();
        }

        public Task HandleAsync(ClipboardPasteActionMessage message, CancellationToken cancellationToken)
        {
            return Paste();
        }

        public Task HandleAsync(ClipboardContentChangedMessage message, CancellationToken cancellationToken)
        {
            // Besides making paste availability reevaluate, the change re-fades items whose paths
            // are in the move clipboard.
            NotifyOfPropertyChange(() => IsPasteEnabled);
            UpdateItemOpacityFromClipboard();
            return Task.CompletedTask;
        }

        public Task HandleAsync(FileMoveCopyCompleteMessage message, CancellationToken cancellationToken)
        {
            return OnFilesMovedCopied(message);
        }

        public Task HandleAsync(FileMoveCopyStartedMessage message, CancellationToken cancellationToken)
        {
            // The moving flag is set only when this locker is among the move or copy targets, and
            // the resulting state is broadcast.
            IsMovingFiles = message.TargetLockers.Any(l => l == LockerId);

            return _eventAggregator.PublishOnUIThreadAsync(new FileMoveCopyChangedMessage(IsMovingFiles), cancellationToken);
        }

        public Task HandleAsync(FilesOperationDiscoveryCompletedMessage message, CancellationToken cancellationToken)
        {
            // Once discovery for a delete operation completes, the selection is cleared so the
            // items being deleted are no longer selected.
            if (message.ProgressOperationType == ProgressOperationType.Delete)
            {
                SelectedItems.Clear();
            }

            return Task.CompletedTask;
        }

        public Task HandleAsync(ItemsSizeAndThumbnailsLoadedMessage message, CancellationToken cancellationToken)
        {
            // Size values arrive after loading. Ordering is refreshed only when the size column is
            // the active sort, so other sorts are not redone.
            var sizeColumn = Columns?
                .FirstOrDefault(c => c.ColumnName.Equals(Strings.SizeColumnName) && c.Sorting != SortDirection.None);

            if (sizeColumn is not null)
            {
                UpdateOrdering?.Invoke(sizeColumn);
            }

            return Task.CompletedTask;
        }

        public Task HandleAsync(SelectedItemSyncPropertiesUpdatedMessage message, CancellationToken cancellationToken)
        {
            return HandleSelectionOnSyncUpdate();
        }

        public Task HandleAsync(ReorderColumnDataTableMessage message, CancellationToken cancellationToken)
        {
            return ReorderDataTable();
        }

        public Task HandleAsync(FileImportBatchFinishedMessage message, CancellationToken cancellationToken)
        {
            return UpdateLockerSize();
        }

        public Task HandleAsync(UserSettingsLoadedMessage message, CancellationToken cancellationToken)
        {
            return InitializeColumns();
        }

        public Task HandleAsync(UserSettingsUpdatedMessage message, CancellationToken cancellationToken)
        {
            InitializeViewMode();
            return Task.CompletedTask;
        }

        public async Task HandleAsync(PreviewFileFromOnboardingMessage message, CancellationToken cancellationToken)
        {
            // The named item, or the first item when no name is given, is opened. First throws if
            // there is no match, and the exception propagates to the aggregator.
            var fileExplorerItem = message.Name != null
                ? Items.First(i => i.NameWithExtension == message.Name)
                : Items.First();

            await Enter(fileExplorerItem);
        }

        /// <summary>
        /// Sets the direction on the view model and the column, asks the view to reorder through
        /// UpdateOrdering, saves the columns on a background task and raises Columns.
        /// </summary>
        private void UpdateSortDirection(SortDirection sortDirection, Column columnToSort)
        {
            SortDirection = sortDirection;
            columnToSort.Sorting = SortDirection;
            UpdateOrdering?.Invoke(columnToSort);
            TaskRunner.Run(UpdateColumnCollectionSettings);
            NotifyOfPropertyChange(() => Columns);
        }

        // Fading moved or pasted items, which is still in clipboard
        private void UpdateItemOpacityFromClipboard()
        {
            // Only items cut for a move are faded. Items whose path matches a clipboard path,
            // ignoring case, get opacity 0.5 and all others return to 1.
            var fileStructureItems = _fileClipboardService.GetAllFiles(FileCopyMoveAction.Move);

            var clipboardFilePaths = fileStructureItems.Select(i => i.Path).ToArray();

            foreach (var item in Items)
            {
                item.Opacity = clipboardFilePaths.Any(i => item.Item.Path.EqualsIgnoringCase(i)) ? 0.5 : 1;
            }
        }

        public async Task HandleAsync(PathInsideLockerChanged message, CancellationToken cancellationToken)
        {
            await NavigateWithNewFileIndex(message.Path);
        }

        public async Task HandleAsync(SearchFilterChanged message, CancellationToken cancellationToken)
        {
            await SearchWithNewFileIndex(message.Filter);
        }

        public Task HandleAsync(LockBeginMessage message, CancellationToken cancellationToken)
        {
            UnsubscribeFromCurrentPath();
            // Clearing the path ensures the locker is subscribed to again after unlocking, even
            // when the same folder is opened.
            _currentSubscribedPath = null;
            return Task.CompletedTask;
        }

        public Task HandleAsync(SubscribedToNewCollectionMessage message, CancellationToken cancellationToken)
        {
            // A new collection arrives unsorted from the service, so the current sort column, or
            // the first column, is applied to it again.
            var columnToSort = Columns.FirstOrDefault(c => c.Sorting != SortDirection.None) ?? Columns.FirstOrDefault();
            if (columnToSort is null)
            {
                return Task.CompletedTask;
            }

            UpdateOrdering?.Invoke(columnToSort);

            return Task.CompletedTask;
        }

        public Task HandleAsync(LockerSyncChangeStartedMessage message, CancellationToken cancellationToken)
        {
            // When a sync starts for this locker, every loaded item is shown as downloading until
            // later sync updates replace the status.
            if (message.LockerId == _locker.LockerId)
            {
                foreach (var item in Items)
                {
                    item.SyncStatus = FileStatus.Download;
                }
            }

            return Task.CompletedTask;
        }

        public Task HandleAsync(NewFolderCreatedMessage message, CancellationToken cancellationToken)
        {
            _enableRenameForNewFolder = true;
            return Task.CompletedTask;
        }
        #endregion

        #region Properties
        /// <summary>
        /// List view shows one card per row. Grid view allows up to 100 and leaves the layout to
        /// wrap them.
        /// </summary>
        public int MaxCardCountInRow => _viewMode == FileExplorerViewMode.List ? LIST_VIEW_ITEMS_PER_ROW : GRID_VIEW_ITEMS_PER_ROW;

        public bool IsSingleFileOrFolderSelected => SelectedItems.Count == 1;

        /// <summary>
        /// True when at least one selected item has a status outside OperationsDeniedIncludeMixed.
        /// </summary>
        public bool IsLocalSelected => SelectedItems?.Any(si => !((IList)Constants.OperationsDeniedIncludeMixed).Contains(si.SyncStatus)) == true;

        public bool IsOffloadSelected => SelectedItems?.Any(si => ((IList)Constants.OperationsDenied).Contains(si.SyncStatus)) == true;

        public bool IsMixedSelected => SelectedItems?.Any(si => si.SyncStatus == FileStatus.Mixed) == true;

        /// <summary>
        /// With an empty selection, All returns true, so IsAllSelectedOffloaded and
        /// IsAllSelectedLocal both report true.
        /// </summary>
        public bool IsAllSelectedOffloaded => SelectedItems?.All(si => ((IList)Constants.OperationsDenied).Contains(si.SyncStatus)) == true;

        /// <summary>
        /// True when at least one selected item is not a container. With an empty selection it is
        /// false.
        /// </summary>
        public bool IsFileSelected => !SelectedItems.All(item => item.Item.IsContainer);

        public bool IsAllSelectedLocal => SelectedItems?.All(si => !((IList)Constants.OperationsDeniedIncludeMixed).Contains(si.SyncStatus)) == true;

        public bool IsInProgressSelected => SelectedItems?.Any(si => si.SyncStatus == FileStatus.Upload || si.SyncStatus == FileStatus.Download) == true;

        /// <summary>
        /// Several items can be opened together only when all are local and the last association
        /// check found one shared association.
        /// </summary>
        public bool IsMultiOpenable => IsAllSelectedLocal && _isTheSameAssociation;

        protected override async Task AllDeselected()
        {
            // Clearing the selection also cancels renames, republishes the locker info so the
            // sidebar shows locker totals, and notifies the sidebar.
            ForceCancelRename();
            await _lockerSizeUpdateService.PublishLockerInfo();
            await _eventAggregator.PublishOnUIThreadAsync(new AllDeselectedMessage());
        }

        private void ClearSelectedItems()
        {
            // Listeners are told before the selection is cleared, so the view can reset its own
            // selection state.
            SelectionCleared?.Invoke(this, EventArgs.Empty);
            SelectedItems.Clear();
        }

        public async Task OnListBoxKeyboardSelectionChanged(object sender, KeyboardSelectionChangedEventArgs e)
        {
            await HandleSelection();
        }

        private Task HandleSelection()
        {
            // A current folder that is missing or not on the mounted volume publishes
            // OperationVolumeDoesNotExistMessage instead of updating the sidebar.
            if (_currentContainer.HasValue && (_navigator?.CurrentFolder == null || !_fileSystem.IsFilePathValidForItsVolume(_navigator.CurrentFolder.Path, _currentContainer.Value.DecryptedPath)))
            {
                return _eventAggregator.PublishOnUIThreadAsync(new OperationVolumeDoesNotExistMessage());
            }

            return UpdateRightSidebar();
        }

        private async Task UpdateRightSidebar()
        {
            // Items that are being deleted are left out, so selecting only such items is treated
            // as no selection.
            var selectedItems = GetSelectedItemsWithoutDeleteInProgress();

            if (selectedItems.Count > 0)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new OpenSelectedItemInfoSidebar());
                // The sidebar is opened before the size is computed, and the size and selection
                // are then sent together in a SelectionChangedMessage.
                var size = await GetSelectionSizeOnBackground();
                await UpdateExistingSelectionData(selectedItems, size);
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new AllDeselectedMessage());
            }
        }

        /// <summary>
        /// Like UpdateRightSidebar, but it does not open the sidebar. An empty selection publishes
        /// AllDeselectedMessage with updateStatus false.
        /// </summary>
        private async Task HandleSelectionOnSyncUpdate()
        {
            var selectedItems = GetSelectedItemsWithoutDeleteInProgress();

            if (selectedItems.Count > 0)
            {
                var size = await GetSelectionSizeOnBackground();
                await UpdateExistingSelectionData(selectedItems, size);
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new AllDeselectedMessage(updateStatus: false));
            }
        }

        public async Task OnSelectionChanged()
        {
            // Repeated events with the same count above one are skipped. For example, going from
            // three selected items to a different three does not resync, but any change of count,
            // or a change of a single selection, does.
            if (SelectedItems.Count == _oldSelectedItemsCount && SelectedItems.Count > 1)
            {
                return;
            }
            _oldSelectedItemsCount = SelectedItems.Count;

            await SyncItemsCollections();
        }

        private Task<long> GetSelectionSizeOnBackground()
        {
            // Any MovedToCloud item in the selection makes the size 0 without computing. Otherwise
            // the size is computed on a thread-pool thread over the underlying items.
            if (!SelectedItems.Any(x => x.SyncStatus == FileStatus.MovedToCloud))
            {
                return Task.Run(() => _fileImporterService.GetSelectionSize(SelectedItems.SelectToArray(item => item.Item)));
            }

            return Task.FromResult(0L);
        }

        private async Task UpdateExistingSelectionData(List<FileExplorerItem> selectedItems, long selectionSize)
        {
            await _eventAggregator.PublishOnUIThreadAsync(new SelectionChangedMessage(selectedItems, selectionSize));
            UpdateSelectionSyncSettings();
        }

        private List<FileExplorerItem> GetSelectedItemsWithoutDeleteInProgress()
        {
            return SelectedItems.Where(x => !x.IsDeleteInProgress).ToList();
        }

        public async Task OnGridLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            _dragDropService.SetDragStartPoint(null);

            // Checks on each left mouse up whether the selected items share an association, which
            // IsMultiOpenable uses, and then raises the selection-dependent flags.
            var isTheSameAssociation = await _fileAssociationService.CheckIfFilesHaveTheSameAssociation(SelectedItems.SelectToArray(i => i.Item));
            _isTheSameAssociation = isTheSameAssociation;
            UpdateSelectionDependentProperties();
        }

        public void ExplorerMouseUp(object sender, MouseEventArgs e)
        {
            UpdateCanChangeSyncStatus();
        }

        public void Grid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Right-clicking the empty grid, where the original source is the grid itself and not
            // a card, clears the selection and resets the sidebar.
            if (e.OriginalSource is Grid)
            {
                SelectedItems.Clear();
                AllDeselected();
            }
        }

        private void UpdateSelectedSyncState(FileStatus status)
        {
            foreach (var item in SelectedItems)
            {
                item.SyncStatus = status;
            }

            UpdateSelectionSyncSettings();
        }

        private void UpdateSelectionDependentProperties()
        {
            NotifyOfPropertyChange(() => IsFileSelected);
            NotifyOfPropertyChange(() => IsSingleFileOrFolderSelected);
            NotifyOfPropertyChange(() => IsMultiOpenable);
        }

        private void UpdateSelectionSyncSettings()
        {
            NotifyOfPropertyChange(() => IsAllSelectedOffloaded);
            NotifyOfPropertyChange(() => IsOffloadSelected);
            NotifyOfPropertyChange(() => IsLocalSelected);
            NotifyOfPropertyChange(() => IsAllSelectedLocal);
            NotifyOfPropertyChange(() => IsInProgressSelected);
            // Also covers the share-via-link, rename and delete flags, because all of them depend
            // on the selected items' sync statuses.
            NotifyOfPropertyChange(() => IsShareViaLinkAvailable);
            NotifyOfPropertyChange(() => IsShareViaLinkEnabled);
            NotifyOfPropertyChange(() => IsRenameEnabled);
            NotifyOfPropertyChange(() => IsDeleteEnabled);
            NotifyOfPropertyChange(() => IsMixedSelected);
        }

        /// <summary>
        /// Enabled when the user has owner access and at least one selected item has a status that
        /// allows sharing by link.
        /// </summary>
        public bool IsShareViaLinkEnabled => CanHandleOwnerAccess && SelectedItems.Any(si => Constants.ShareFileViaLinkAllowedStatus.Contains(si.SyncStatus));
        /// <summary>
        /// Visible only with the feature toggle and the organization's guest sharing both on, a
        /// single selected item that is a file, and a cloud locker.
        /// </summary>
        public bool IsShareViaLinkAvailable => _isShareViaLinkEnabled && _isGuestSharingEnabled && IsSingleFileOrFolderSelected &&
                                               IsCloudLocker && IsFileSelected;
        public override bool CanHandleOwnerAccess
        {
            get => base.CanHandleOwnerAccess;
            set
            {
                base.CanHandleOwnerAccess = value;
                NotifyOfPropertyChange(() => IsShareViaLinkEnabled);
            }
        }

        private async Task InitializeShare()
        {
            // The feature toggles are loaded first. OnInitializeAsync calls this before
            // InitializeFileOperations, which reads the trash bin flag.
            _isShareViaLinkEnabled = await _featureToggleService.IsShareViaLinkEnabled();
            _isTrashBinEnabled = await _featureToggleService.IsTrashBinEnabled();
        }

        public void ShareViaLink()
        {
            _shareViaLinkEventsService.SendManageShareCopyContextMenu();
            // Single requires exactly one selected item. A missing link, an empty temporary user
            // id or an expiry before the current UTC time opens the dialog for a new link.
            // Otherwise the existing link data is passed to the dialog.
            var selectedItem = SelectedItems.Single();
            if (selectedItem.ShareFileViaLinkData is null || selectedItem.ShareFileViaLinkData.TemporaryUserId.IsEmpty() ||
                selectedItem.ShareFileViaLinkData.ExpiresOn < DateTime.UtcNow)
            {
                _lockerDialogService.ShowShareFileViaLinkDialog(_locker.LockerId, selectedItem.CloudId);
            }
            else
            {
                _lockerDialogService.ShowShareFileViaLinkDialog(_locker.LockerId, selectedItem.CloudId,
                    selectedItem.ShareFileViaLinkData);
            }
        }

        private async Task IsGuestSharingEnabled()
        {
            // Loads the organization's guest sharing setting and raises IsShareViaLinkAvailable,
            // since that depends on it.
            _isGuestSharingEnabled = (await _organizationSettingsGrpcService.GetOrganizationGuestSharingSetting()).Value;
            NotifyOfPropertyChange(() => IsShareViaLinkAvailable);
        }
        #endregion

        #region ViewItems
        /// <summary>
        /// Raised with the column to order by. The view applies the ordering, so nothing happens
        /// when no one is subscribed.
        /// </summary>
        public event SortingHandler UpdateOrdering;

        public event EventHandler DataTableUpdated;

        public event EventHandler SelectionCleared;

        public ObservableCollection<Column> Columns { get; private set; }

        public DataTable ColumnsTable
        {
            get => _columnsTable;
            set
            {
                // Listeners are told after the new table is stored, so the view can rebuild its
                // columns from it.
                Set(ref _columnsTable, value);
                DataTableUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public FileExplorerViewMode ViewMode
        {
            get => _viewMode;
            set
            {
                // Setting the same mode does nothing. OnViewModeChanged runs only when Set reports
                // a real change.
                if (_viewMode == value)
                    return;

                if (Set(ref _viewMode, value))
                {
                    OnViewModeChanged(value);
                }
            }
        }

        public SortDirection SortDirection
        {
            get => _sortDirection;
            set => Set(ref _sortDirection, value);
        }

        private void InitializeViewMode()
        {
            // The view mode is applied on the UI thread. Without an application dispatcher, as in
            // tests, nothing is set.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher?.CheckAccess() == true)
            {
                ViewMode = _userSettingsManager.GetViewMode();
                return;
            }

            dispatcher?.Invoke(() => ViewMode = _userSettingsManager.GetViewMode());
        }

        private Task InitializeColumns()
        {
            // Columns are loaded from user settings once. Later calls return right away, so a user
            // settings update does not replace columns that are already loaded.
            if (Columns != null)
            {
                return Task.CompletedTask;
            }

            Columns = new ObservableCollection<Column>(_userSettingsManager.GetColumnsCollection());
            InitializeSorting();
            return _eventAggregator.PublishOnUIThreadAsync(new ColumnsInitializedMessage(Columns));
        }

        private void InitializeSorting()
        {
            // A sort direction that is already set is kept. Otherwise it comes from the first
            // sorted column in the settings, or defaults to Ascending.
            if (_sortDirection != SortDirection.None)
                return;

            _sortDirection = Columns.FirstOrDefault(c => c.Sorting != SortDirection.None)?.Sorting ?? SortDirection.Ascending;
        }

        private async Task AfterActivateViewItems()
        {
            ViewMode = _userSettingsManager.GetViewMode();
            if (Columns == null)
            {
                await InitializeColumns();
            }
        }

        public void ViewAs(FileExplorerViewMode view)
        {
            try
            {
                // The view mode is saved in the background while the UI switches at once. Names
                // are truncated again because the available width changes with the layout. Errors
                // are logged and shown to the user.
                TaskRunner.Run(() =>
                {
                    _userSettingsManager.SetViewMode(view, true);
                });
                ViewMode = view;
                foreach (var item in Items)
                {
                    item.UpdateNameTruncation();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed setting explorer layout.", e);
                _messageDialogService.ShowErrorMessage("Failed setting explorer layout. " + e.Message);
            }
        }

        public async Task ViewAsChange(FileExplorerViewMode view)
        {
            // Goes through the aggregator, so the ViewAsMessage handler both applies the mode and
            // sends analytics.
            await _eventAggregator.PublishOnUIThreadAsync(new ViewAsMessage(view));
        }

        private void UpdateColumnCollectionSettings()
        {
            // Saving is skipped until user settings have loaded, so default columns do not
            // overwrite the saved ones.
            if (!_userSettingsManager.AreSettingsLoaded())
                return;

            _userSettingsManager.SetColumnsCollection(Columns, true);
        }

        public async Task ToggleColumnVisibility(ColumnMenuItemViewModel columnMenuItem)
        {
            _isColumnsReordered = false;
            // Turning a column on or off removes the column if it is shown, or else adds the
            // default column with that name at the end, then rebuilds the table.
            var existingColumn = Columns.FirstOrDefault(c => c.ColumnName.Equals(columnMenuItem.ColumnName));
            if (existingColumn != null)
            {
                Columns.Remove(existingColumn);
            }
            else
            {
                var defaultColumn = Constants.COLUMNS_DEFAULT.FirstOrDefault(c => c.ColumnName.Equals(columnMenuItem.ColumnName));
                Columns.Add(defaultColumn);
            }

            await ReorderDataTable();
        }

        public async Task ReorderDataTable()
        {
            _isColumnsReordered = false;
            // One DataColumn per visible column, in the current order. The SortingMessage then
            // applies the current sort again through HandleAsync(SortingMessage).
            var table = new DataTable();
            foreach (var column in Columns)
            {
                table.Columns.Add(new DataColumn(column.ColumnName));
            }

            ColumnsTable = table;
            await _eventAggregator.PublishOnUIThreadAsync(new SortingMessage(SortDirection));
            _isColumnsReordered = true;
        }

        [ExcludeFromCodeCoverage]
        public void ColumnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var datagridColumn = ((sender as Grid)?.TemplatedParent as DataGridColumnHeader)?.Column;
            if (datagridColumn == null)
                return;

            var column = Columns.FirstOrDefault(c => c.ColumnName.Equals(datagridColumn.Header.ToString()));
            // Widths at or below the column's minimum width are not stored.
            if (column != null && e.NewSize.Width > column.MinWidth)
            {
                column.Width = e.NewSize.Width;
            }
        }

        [ExcludeFromCodeCoverage]
        public void ColumnIndexChanged(DataGridColumnEventArgs e)
        {
            // Moves are ignored while the table is rebuilt. Afterwards the model column is moved
            // to the header's new display index, so Columns follows the order on screen.
            if (!_isColumnsReordered)
                return;

            var oldIndex = Columns.IndexOf(Columns.FirstOrDefault(c => c.ColumnName.Equals(e.Column.Header.ToString())));
            var newIndex = e.Column.DisplayIndex;
            Columns.Move(oldIndex, newIndex);
        }

        [ExcludeFromCodeCoverage]
        public async Task SortDirectionChanged(MenuItem item)
        {
            // The menu item's header text must match a SortDirection member name. Choosing the
            // current direction does nothing.
            var direction = (SortDirection)Enum.Parse(typeof(SortDirection), item.Header.ToString());
            if (direction == SortDirection)
                return;

            await _eventAggregator.PublishOnUIThreadAsync(new SortingMessage(direction));
        }

        [ExcludeFromCodeCoverage]
        public async Task ColumnSortingChanged(DataGridSortingEventArgs e)
        {
            // The grid's own sorting is cancelled. A click on a column that already has a
            // direction flips between ascending and descending, and the sort is then moved to the
            // clicked column.
            e.Handled = true;
            var column = Columns.FirstOrDefault(c => c.ColumnName.Equals(e.Column.Header.ToString()));
            if (e.Column.SortDirection.HasValue)
            {
                SortDirection = SortDirection == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
            }

            await ChangeSortingColumn(column);
        }

        public async Task ChangeSortingColumn(Column columnToSort)
        {
            // Only one column can be sorted: all are reset to None before the chosen one gets the
            // current direction. The published SortingMessage then reorders the view and saves the
            // columns.
            Columns.ForEach(c => c.Sorting = SortDirection.None);
            columnToSort.Sorting = SortDirection;
            await _eventAggregator.PublishOnUIThreadAsync(new SortingMessage(SortDirection));
        }

        public void OnHeaderThumbReleased()
        {
            // Column widths changed by dragging the header thumb are saved when the thumb is
            // released.
            TaskRunner.Run(UpdateColumnCollectionSettings);
            DataTableUpdated?.Invoke(this, EventArgs.Empty);
        }

        [ExcludeFromCodeCoverage]
        public void OnListHeaderThumbDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the double-click handled stops the grid from auto-sizing the column.
            e.Handled = true;
        }

        private void OnViewModeChanged(FileExplorerViewMode value)
        {
            if (_viewMode == FileExplorerViewMode.List)
            {
                // In list view the item count is reported again and a container refresh follows,
                // since the list layout depends on it.
                OnItemsCountChanged(Items.Count).ContinueWith(t => RefreshContainer());
            }

            // The drag-drop service is given the mode, focus returns to the explorer and
            // MaxCardCountInRow is raised for the new layout.
            _dragDropService.ViewMode = value;
            OnFocusingExplorer();
            NotifyOfPropertyChange(() => MaxCardCountInRow);
        }
        #endregion

        #region Constructor
        private readonly IMelranexLogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly IWindowsClipboard _clipboard;
        private readonly IUserOnboardingEventsServiceWrapper _onboardingEvents;
        private readonly IFileAssociationService _fileAssociationService;
        private readonly IExplorerItemOpeningCommandHandler _explorerItemOpeningCommandHandler;
        private readonly IExplorerItemCreationCommandHandler _explorerItemCreateNewCommandHandler;
        private readonly IExplorerItemRenameCommandHandler _explorerItemRenameCommandHandler;
        private readonly IFileExplorerClipboardCommandHandler _fileExplorerClipboardCommandHandler;
        private readonly IExplorerItemOnloadOffloadCommandHandler _explorerItemOnloadOffloadCommandHandler;
        private readonly IExplorerItemDeleteCommandHandler _explorerItemDeleteCommandHandler;
        private readonly ILockerContentsService _lockerContentsService;

        public ObservableCollection<ColumnMenuItemViewModel> ColumnMenuItems { get; }
            = new ObservableCollection<ColumnMenuItemViewModel>(Constants.COLUMNS_DEFAULT.Select(c => new ColumnMenuItemViewModel(c)));
        /// <summary>
        /// The selection is kept separately from the items. SyncItemsCollections copies it onto
        /// each item's IsSelected flag.
        /// </summary>
        public DevExpress.Xpf.Core.ObservableCollectionCore<FileExplorerItem> SelectedItems { get; } = new DevExpress.Xpf.Core.ObservableCollectionCore<FileExplorerItem>();

        private BindableCollection<FileExplorerItem> _items = new BindableCollection<FileExplorerItem>();
        private ILockerContainer _lockerContainer;
        private Locker _locker;
        private string _lockerId;
        private bool _isTrashBinEnabled;
        /// <summary>
        /// Set by NewFolderCreatedMessage and cleared once the created folder enters rename mode in
        /// HandleAsync(FolderCreatedMessage).
        /// </summary>
        private bool _enableRenameForNewFolder;

        public delegate void SortingHandler(Column column);

        public FileExplorerViewModel(
            INavigator navigator,
            IDragDropService dragDropService,
            IEventAggregator eventAggregator,
            IMessageDialogService messageDialogService,
            IFileClipboardService fileClipboardService,
            IFileCopyPasteService fileCopyPasteService,
            IGlobalMessengerService globalMessengerService,
            IFileImporterService fileImporterService,
            IClipboardMonitoringService clipboardMonitoringService,
            ILockerDialogService lockerDialogService,
            ICurrentContainer currentContainer,
            ILockerPermissionManager lockerPermissionManager,
            IUserSettingsManager userSettingsManager,
            ILockerSizeUpdateService lockerSizeUpdateService,
            IMainAppLockerManager lockerManager,
            ILockerShareEventsService lockerShareEventsService,
            ILockerEventsWrapper lockerEventsWrapper,
            IOrganizationSettingsGrpcService organizationSettingsGrpcService,
            IFeatureToggleService featureToggleService,
            IShareFileViaLinkEventsService shareViaLinkEventsService,
            IMelranexLogger logger,
            IUserOnboardingEventsServiceWrapper onboardingEvents,
            IBugsnagErrorLogger bugsnagErrorLogger,
            IFileSystem fileSystem,
            IWindowsClipboard clipboard,
            IFileAssociationService fileAssociationService,
            IExplorerItemOpeningCommandHandler explorerItemOpeningCommandHandler,
            IExplorerItemCreationCommandHandler explorerItemCreateNewCommandHandler,
            IExplorerItemRenameCommandHandler explorerItemRenameCommandHandler,
            IFileExplorerClipboardCommandHandler fileExplorerClipboardCommandHandler,
            IExplorerItemOnloadOffloadCommandHandler explorerItemOnloadOffloadCommandHandler,
            IExplorerItemDeleteCommandHandler explorerItemDeleteCommandHandler,
            ILockerContentsService lockerContentsService) : base(
            navigator,
            eventAggregator,
            dragDropService,
            lockerPermissionManager,
            lockerShareEventsService,
            logger,
            bugsnagErrorLogger)
        {
            _featureToggleService = featureToggleService;
            _navigator = navigator;
            _dragDropService = dragDropService;
            _eventAggregator = eventAggregator;
            _messageDialogService = messageDialogService;
            _fileClipboardService = fileClipboardService;
            _fileCopyPasteService = fileCopyPasteService;
            _globalMessengerService = globalMessengerService;
            _fileImporterService = fileImporterService;
            _clipboardMonitoringService = clipboardMonitoringService;
            _lockerDialogService = lockerDialogService;
            _currentContainer = currentContainer;
            _userSettingsManager = userSettingsManager;
            _lockerEventsWrapper = lockerEventsWrapper;
            _lockerSizeUpdateService = lockerSizeUpdateService;
            _organizationSettingsGrpcService = organizationSettingsGrpcService;
            _featureToggleService = featureToggleService;
            _shareViaLinkEventsService = shareViaLinkEventsService;
            _logger = logger;
            _onboardingEvents = onboardingEvents;
            _fileSystem = fileSystem;
            _clipboard = clipboard;
            _fileAssociationService = fileAssociationService;
            _explorerItemOpeningCommandHandler = explorerItemOpeningCommandHandler;
            _explorerItemCreateNewCommandHandler = explorerItemCreateNewCommandHandler;
            _explorerItemRenameCommandHandler = explorerItemRenameCommandHandler;
            _fileExplorerClipboardCommandHandler = fileExplorerClipboardCommandHandler;
            _explorerItemOnloadOffloadCommandHandler =  explorerItemOnloadOffloadCommandHandler;
            _explorerItemDeleteCommandHandler = explorerItemDeleteCommandHandler;
            _lockerContentsService = lockerContentsService;

            // These three subscriptions are made when the object is built, so folder changes,
            // clipboard updates and locker path changes reach it before activation.
            _navigator.FolderChanged += OnFolderChanged;
            _clipboardMonitoringService.ClipboardUpdated += ClipboardUpdated;

            lockerManager.LockerPathChanged += OnLockerPathChanged;
        }

        public string LockerId
        {
            get
            {
                // The id is taken from the current folder's path on first read and cached. It
                // stays empty while no folder is open.
                if (!string.IsNullOrEmpty(_lockerId))
                {
                    return _lockerId;
                }

                if (_navigator.CurrentFolder != null)
                {
                    UpdateLockerId(_navigator.CurrentFolder.Path);
                }

                return _lockerId;
            }
        }

        public bool IsCloudLocker => _locker?.Type == Data.Lockers.LockerType.Cloud;
        private bool _isMovingFiles;
        #endregion
        public bool IsMovingFiles
        {
            get => _isMovingFiles;
            set
            {
                _isMovingFiles = value;
                NotifyOfPropertyChange(() => IsRenameEnabled);
            }
        }

        private bool _canChangeSyncStatus;

        public bool CanChangeSyncStatus
        {
            get => _canChangeSyncStatus;
            set => Set(ref _canChangeSyncStatus, value);
        }

        public override bool CanEditAddDeleteFiles
        {
            get => base.CanEditAddDeleteFiles;
            set
            {
                // Every flag that depends on edit rights is raised again, so menu items and drop
                // targets update when permissions change.
                base.CanEditAddDeleteFiles = value;
                NotifyOfPropertyChange(() => IsDropAllowed);
                NotifyOfPropertyChange(() => IsRenameEnabled);
                NotifyOfPropertyChange(() => IsPasteEnabled);
                NotifyOfPropertyChange(() => IsDeleteEnabled);
                NotifyOfPropertyChange(() => IsShareViaLinkEnabled);
            }
        }

        public override bool IsSearchMode
        {
            get => base.IsSearchMode;
            set
            {
                // Paste and drop both check search mode, so they are raised again whenever it
                // changes.
                base.IsSearchMode = value;

                NotifyOfPropertyChange(() => IsPasteEnabled);
                NotifyOfPropertyChange(() => IsDropAllowed);
            }
        }

        public BindableCollection<FileExplorerItem> Items
        {
            get => _items;
            private set => Set(ref _items, value);
        }

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            // Order matters here: feature toggles are loaded before soft delete is computed, and
            // the result is broadcast after the guest sharing setting is loaded.
            await base.OnInitializeAsync(cancellationToken);
            await InitializeShare();
            InitializeFileOperations();
            await IsGuestSharingEnabled();
            await _eventAggregator.PublishOnUIThreadAsync(new IsSoftDeleteEnabledChangedMessage { IsEnabled = IsSoftDeleteEnabled }, cancellationToken);
        }

        public override async Task AfterActivate()
        {
            // View mode and columns are restored before clipboard and search state are
            // republished. Sidebar visibility is then applied without animation.
            await AfterActivateViewItems();
            await AfterActivateFileOperations();
            await _eventAggregator.PublishOnUIThreadAsync(new SideBarToggleMessage(_userSettingsManager.GetSidebarVisibility(), useAnimation: false));
        }

        private async void OnLockerPathChanged(object sender, LockerPathChangedEventArgs e)
        {
            // A locker path change passes the old path, the locker's container name and the new
            // path on to UpdateLockerName.
            await UpdateLockerName(e.OldPath, e.Locker.ContainerName(), e.NewPath);
        }

        #region EventHandleres
        public void OnFolderChanged(object sender, FolderChangeNavigationEventArgs e)
        {
            OnFocusingExplorer();
        }

        private void OnFilesAddedMessage(FilesAddedMessage message)
        {
            // Locker size is always refreshed in the background. The contents reload only when the
            // message forces it and renaming is allowed.
            TaskRunner.Run(UpdateLockerSize);

            if (!message.ForceReload || !IsRenameEnabled)
            {
                return;
            }
            RefreshContainer();
        }
        #endregion
        #region LockerNameChanges

        public async Task UpdateLockerName(string path, string newName, string newPath)
        {
            // Runs only when both the old path and the new name are given, the old path is the
            // current locker container's path (ignoring case), and a folder is open.
            if (string.IsNullOrWhiteSpace(newName) || string.IsNullOrWhiteSpace(path) || _lockerContainer?.Path?.EqualsIgnoringCase(path) != true || _navigator.CurrentFolder is null)
            {
                return;
            }

            _lockerContainer.UpdateName(newName);
            await UpdateLockerSize();

            var selectedFolder = _navigator.CurrentFolder;

            if (!string.IsNullOrWhiteSpace(newPath))
            {
                // With a new path, the current position relative to the mount is saved, for
                // example D:\Vault\Docs becomes \Docs, and the container is re-initialized at the
                // new path so navigation can resume there after loading.
                _currentContainer.NavigationPathAfterLoad = _navigator.CurrentFolder.Path.Replace(_lockerContainer.DecryptedPath, string.Empty);
                _currentContainer.Initialize(new LockerContainer(newPath));

                await _eventAggregator.PublishOnUIThreadAsync(new ContainerReadyForInitializationMessage());
            }
            else
            {
                // Without a new path, the navigator goes to the renamed root and then back to the
                // saved folder, so the breadcrumb shows the new name.
                _navigator.Navigate(new Folder(_lockerContainer.DecryptedPath, null), LockerContainerPath.Unextended(newName));
                _navigator.Navigate(selectedFolder);
            }
        }

        public Task UpdateLockerSize()
        {
            return _lockerSizeUpdateService.PublishLockerInfo();
        }

        #endregion
        #region BusinessLogic
        private void UpdateLockerId(string path)
        {
            // LockerIdService derives the id from the path, and the cached value is what LockerId
            // returns from then on.
            _lockerId = LockerIdService.GetFromPath(path);
        }

        private void ClipboardUpdated(object sender, EventArgs e)
        {
            var clipboardHasFiles = _clipboard.ContainsFileDropList();
            //Clear clipboard data for copy-paste when new data arrives from FileDropList
            if (clipboardHasFiles)
            {
                _fileClipboardService.RemoveAll();
            }

            // The change is posted through the global messenger, which in turn reaches
            // HandleAsync(ClipboardContentChangedMessage).
            _globalMessengerService.PostGlobalMessage(new ClipboardContentChangedMessage(clipboardHasFiles));
        }

        private async Task SyncItemsCollections()
        {
            // Each item's IsSelected flag is copied from the selection. Renamed items are then
            // swapped in, the selection flags are raised and the sidebar is updated, in that
            // order.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].IsSelected = SelectedItems.Contains(Items[i]);
            }

            HandleSelectionRenamedItems();
            UpdateSelectionDependentProperties();
            await HandleSelection();
        }

        private void HandleSelectionRenamedItems()
        {
            for (var i = 0; i < SelectedItems.Count; i++)
            {
                var selectedItem = SelectedItems[i];
                // A selected item needs replacing when its rename is finished, it has a non-empty
                // new name and that name differs from its current name. The item in Items whose
                // Name matches the new name, ignoring case, then takes its place in the selection.
                if (!(selectedItem.Renaming is false
                      && !string.IsNullOrEmpty(selectedItem.NewName)
                      && selectedItem.Name != selectedItem.NewName)) continue;

                var renamedItem = Items.FirstOrDefault(f => SelectedItems[i].NewName.EqualsIgnoringCaseInvariantCulture(f.Name));
                if (renamedItem is null) continue;

                SelectedItems[i] = renamedItem;
                renamedItem.IsSelected = true;
            }
        }

        protected override async Task OnMountedLockerPathChanged(Locker locker, ILockerContainer lockerContainer)
        {
            // After the base update, the locker and its container are stored and the cloud, sync
            // and soft delete states are recomputed. The soft delete state is broadcast because
            // other parts of the UI follow it.
            await base.OnMountedLockerPathChanged(locker, lockerContainer);
            _locker = locker;
            _lockerContainer = lockerContainer;
            NotifyOfPropertyChange(() => IsCloudLocker);
            UpdateCanChangeSyncStatus();
            IsSoftDeleteEnabled = _isTrashBinEnabled && _locker.IsCloudLocker();
            await _eventAggregator.PublishOnUIThreadAsync(new IsSoftDeleteEnabledChangedMessage { IsEnabled = IsSoftDeleteEnabled });
        }

        public bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot)
        {
            // The view activates only when there are files and the trash bin is not selected. The
            // locker id and root flag are not used.
            return filesCount > 0 && !IsTrashBinSelected;
        }

        public void UpdateCanChangeSyncStatus()
        {
            // Sync status can change only when no selected item is NotSynced. An empty selection
            // gives true.
            CanChangeSyncStatus = SelectedItems.All(x => x.SyncStatus != FileStatus.NotSynced);
        }
        #endregion
    }
}
