using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using EvriLix.CloudUI.Interfaces;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.CloudUI.ViewModels
{
    /// <summary>
    /// Sidebar entry for a cloud locker: the local entry's drag-drop and rename, plus the locker's
    /// sync status and progress, whose dialog opens from the status icon.
    /// </summary>
    public class CloudLockerSideBarItemViewModel : LockerListItemViewModel, ICloudLockerSideBarItemViewModel
    {
        private readonly ILockerListItemDragDropService _lockerListItemDragDropService;
        private readonly ILockerListItemRenameService _lockerListItemRenameService;
        private readonly ILockerDialogService _lockerDialogService;

        public override LockerListItemType Type => LockerListItemType.Cloud;

        public double SyncProgress => Value.SyncProgress;

        public LockerStatus SyncStatus => Value.SyncStatus;

        public CloudLockerSideBarItemViewModel(
            IEventAggregator eventAggregator,
            IMainAppLockerManager lockerManager,
            ILockerListItemDragDropService lockerListItemDragDropService,
            ILockerListItemRenameService lockerListItemRenameService,
            ILockerDialogService lockerDialogService,
            IEnumerable<ICloudLockerMenuItemViewModel> menuItems,
            Locker locker
        ) : base(eventAggregator, lockerManager, locker)
        {
            _lockerListItemDragDropService = lockerListItemDragDropService;
            _lockerListItemRenameService = lockerListItemRenameService;
            _lockerDialogService = lockerDialogService;

            SetupContextMenu(menuItems);
        }

        public void ItemDraggedOver(object sender, DragEventArgs e)
        {
            _lockerListItemDragDropService.ItemDraggedOver(this, e);
        }

        public void ItemDragEnter(object sender, DragEventArgs e)
        {
            _lockerListItemDragDropService.ItemDragEnter(this, e);
        }

        public void ItemDragLeave(object sender, DragEventArgs e)
        {
            _lockerListItemDragDropService.ItemDragLeave(this, e);
        }

        public async Task ItemDropped(object sender, DragEventArgs e)
        {
            await _lockerListItemDragDropService.ItemDropped(this, e);
        }

        public override void OnKeyboardKeyClicked(KeyEventArgs e)
        {
            // As on a local entry, only F2 starts a rename.
            if (e.Key == Key.F2)
            {
                _lockerListItemRenameService.RenameInitialize(this);
            }
        }

        public void CancelRename()
        {
            _lockerListItemRenameService.CancelRename(this);
        }

        public async Task Rename(object sender, RoutedEventArgs e)
        {
            await _lockerListItemRenameService.RenameLocker(this);
        }

        public Task ShowStatus(object sender, MouseButtonEventArgs e)
        {
            return _lockerDialogService.ShowStatusDialog(SyncStatus, Value);
        }

        /// <summary>
        /// The status and progress are the locker's, so each update of it re-raises both.
        /// </summary>
        protected override void OnLockerUpdate()
        {
            NotifyOfPropertyChange(nameof(SyncStatus));
            NotifyOfPropertyChange(nameof(SyncProgress));
        }
    }
}
