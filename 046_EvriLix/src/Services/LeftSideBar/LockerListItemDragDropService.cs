/*
 * Handles drag-and-drop onto locker entries in the side bar. Drag enter and drag over run the same
 * validity check, which sets the item's drop-target highlight, the drag effect and whether the
 * event is handled, while leave and drop clear the highlight. On drop the check runs again, then
 * the target locker is fetched from the mounter service. The dragged items are passed to the
 * shared drag-drop service with the locker's decrypted root as the destination folder, and any
 * failure is logged and shown in an error dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.DragDropService;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LeftSideBar
{
    [AppScope(Scope.Shared, true)]
    public class LockerListItemDragDropService : ILockerListItemDragDropService
    {
        private readonly IMelranexLogger _logger;
        private readonly IMounterService _mounterService;
        private readonly ILockerAllowedActionService _lockerAllowedActionService;
        private readonly ICurrentContainer _currentContainer;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IDragDropService _dragDropService;

        public LockerListItemDragDropService(
            IMounterService mounterService,
            ILockerAllowedActionService lockerAllowedActionService,
            ICurrentContainer currentContainer,
            IMessageDialogService messageDialogService,
            IDragDropService dragDropService,
            IMelranexLogger logger
        )
        {
            _mounterService = mounterService;
            _lockerAllowedActionService = lockerAllowedActionService;
            _currentContainer = currentContainer;
            _messageDialogService = messageDialogService;
            _dragDropService = dragDropService;
            _logger = logger;
        }

        public void ItemDraggedOver(ILockerListItemViewModel sideBarItem, DragEventArgs e)
        {
            ItemSetDropTarget(sideBarItem, e);
        }

        public void ItemDragEnter(ILockerListItemViewModel sideBarItem, DragEventArgs e)
        {
            ItemSetDropTarget(sideBarItem, e);
        }

        public void ItemDragLeave(ILockerListItemViewModel sideBarItem, DragEventArgs e)
        {
            sideBarItem.IsDropTarget = false;
        }

        public async Task ItemDropped(ILockerListItemViewModel sideBarItem, DragEventArgs e)
        {
            sideBarItem.IsDropTarget = false;
            // Checked again at drop time; an invalid drop returns with e.Handled left untouched.
            if (!IsValidItemDropTarget(sideBarItem, e))
            {
                return;
            }

            try
            {
                // Set before the first await, because routed-event routing only sees changes made
                // synchronously in the handler.
                e.Handled = true;
                // The locker is looked up by the list item's path and wrapped in a LockerContainer
                // to get its decrypted root.
                ILockerContainer container = new LockerContainer(await _mounterService.GetLocker(sideBarItem.Value.Path));
                await _dragDropService.ItemsDropped(new Folder(container.DecryptedPath), e);
            }
            catch (Exception exception)
            {
                _logger.Error("Failed to drag and drop items: ", exception, MelranexLoggerScope.Feature);
                _messageDialogService.ShowErrorMessage(
                    string.Format(Strings.FailedDragAndDrop, exception.Message)
                );
            }
        }

        private bool IsValidItemDropTarget(ILockerListItemViewModel sideBarItem, DragEventArgs e)
        {
            // First gate: the locker's allowed actions must permit adding, editing and deleting
            // files.
            if (!_lockerAllowedActionService.CanEditAddDeleteFiles(sideBarItem.Value))
            {
                return false;
            }

            // Rejects data that isn't explorer items, and any drag in which an item has an
            // in-progress sync status.
            if (!_dragDropService.TryGetExplorerItemsFromData(e.Data, out var draggedItems)
                || !draggedItems.All(s => !Constants.InProgressStatus.Contains(s.SyncStatus)))
            {
                return false;
            }

            // True when at least one dragged item sits directly in the mounted locker's decrypted
            // root folder.
            bool dropTargetIsTheSameLocker = draggedItems.Any(i => i.FolderPath.EqualsIgnoringCase(_currentContainer.Value.DecryptedPath));
            // Items with a denied or mixed status may only be dropped onto the mounted locker's
            // own entry, and only when none of them sits in its root; dropped onto any other
            // locker they are refused.
            if (draggedItems.Any(i => Constants.OperationsDeniedIncludeMixed.Contains(i.SyncStatus)))
            {
                return sideBarItem.Value.Path == _currentContainer.Value.Path && !dropTargetIsTheSameLocker;
            }

            // Otherwise any other locker accepts the drop, while the mounted locker accepts it
            // only when no dragged item already sits in its root.
            return sideBarItem.Value.Path != _currentContainer.Value.Path || !dropTargetIsTheSameLocker;
        }

        private void ItemSetDropTarget(ILockerListItemViewModel sideBarItem, DragEventArgs e)
        {
            bool isValidItemDropTarget = IsValidItemDropTarget(sideBarItem, e);
            SetIsDropTarget(sideBarItem, isValidItemDropTarget, e);
            SetItemDragDropEffect(sideBarItem, isValidItemDropTarget, e);
            // Claims the event only while the highlight is on, so invalid drags keep bubbling to
            // other handlers.
            e.Handled = sideBarItem.IsDropTarget;
        }

        private void SetIsDropTarget(ILockerListItemViewModel sideBarItem, bool isValidItemDropTarget, DragEventArgs e)
        {
            // The highlight also needs the shared service to accept the drop source, so it can
            // stay off even when the target is valid.
            sideBarItem.IsDropTarget = isValidItemDropTarget && _dragDropService.IsDropSourceValid(e);
        }

        private void SetItemDragDropEffect(
            ILockerListItemViewModel sideBarItem,
            bool isValidItemDropTarget,
            DragEventArgs e)
        {
            if (!isValidItemDropTarget)
            {
                // None shows the no-drop cursor for invalid targets; valid targets request Move
                // through the shared service's SetDragDropEffect.
                e.Effects = DragDropEffects.None;
                return;
            }

            _dragDropService.SetDragDropEffect(e, DragDropEffects.Move);
        }
    }
}
