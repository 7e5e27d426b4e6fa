/*
 * Sidebar row for a locker that is not a cloud locker. It sends drag, drop and rename actions to
 * shared services, passing itself so those services know which row they act on. F2 starts a
 * rename. When the view loads, it reads a feature toggle that the view can bind to.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Sidebar.LeftSideBar.Interfaces;
using EvriLix.UIControls.Interfaces;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using System.Collections.Generic;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    public class LocalLockerSideBarItemViewModel : LockerListItemViewModel, ILocalLockerSideBarItemViewModel
    {
        private readonly ILockerListItemDragDropService _lockerListItemDragDropService;
        private readonly ILockerListItemRenameService _lockerListItemRenameService;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly ILinkOpener _linkOpener;

        /// <summary>
        /// Backing field for IsRemoveLocalLockersEnabled; it stays false until OnViewLoaded has
        /// awaited the toggle service.
        /// </summary>
        private bool _isRemoveLocalLockersEnabled;

        public override LockerListItemType Type => LockerListItemType.Local;


        public bool IsRemoveLocalLockersEnabled    
        {
            get => _isRemoveLocalLockersEnabled;
            set => Set(ref _isRemoveLocalLockersEnabled, value);
        }


        public LocalLockerSideBarItemViewModel(
            IEventAggregator eventAggregator,
            IMainAppLockerManager lockerManager,
            ILockerListItemDragDropService lockerListItemDragDropService,
            ILockerListItemRenameService lockerListItemRenameService,
            IFeatureToggleService featureToggleService,
            ILinkOpener linkOpener,
            IEnumerable<ILocalLockerMenuItemViewModel> menuItems,
            Locker locker
        ) : base(eventAggregator, lockerManager, locker)
        {
            _lockerListItemDragDropService = lockerListItemDragDropService;
            _lockerListItemRenameService = lockerListItemRenameService;
            _featureToggleService = featureToggleService;
            _linkOpener = linkOpener;

            // Builds the context menu from the local-locker menu items the container injects.
            SetupContextMenu(menuItems);
        }

        /// <summary>
        /// This is async void, so the toggle lookup runs after base.OnViewLoaded returns. An
        /// exception thrown here does not reach the caller.
        /// </summary>
        protected async override void OnViewLoaded(object view){
            base.OnViewLoaded(view);

            IsRemoveLocalLockersEnabled = await _featureToggleService.IsRemoveLocalLockersEnabled();
        }

        /// <summary>
        /// Each drag handler ignores the WPF sender and passes this view model, so the service
        /// works on the row's locker.
        /// </summary>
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
            // Only F2 is handled; every other key is ignored.
            if (e.Key == Key.F2) {
                InitializeRename();
            }
        }

        public void CancelRename()
        {
            _lockerListItemRenameService.CancelRename(this);
        }

        /// <summary>
        /// Commits the rename through the service, which receives this row.
        /// </summary>
        public async Task Rename(object sender, RoutedEventArgs e)
        {
            await _lockerListItemRenameService.RenameLocker(this);
        }

        private void InitializeRename()
        {
            _lockerListItemRenameService.RenameInitialize(this);
        }

        /// <summary>
        /// Left empty, so locker updates trigger nothing extra for local rows.
        /// </summary>
        protected override void OnLockerUpdate() { }

        public void OpenLocalLockerMigrationInstructions()
        {
            _linkOpener.ShowLocalLockerMigrationInstructions();
        }
    }
}
