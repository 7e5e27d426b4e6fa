using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.CloudUI.Interfaces;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Lockers;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.CloudUI.ViewModels
{
    /// <summary>
    /// Sidebar entry for a locker that can't be reached. It offers the menu of a locker whose folder
    /// is not found, and selecting it opens the locker-unavailable dialog instead of the locker.
    /// </summary>
    public class InaccessibleLockerSideBarItemViewModel : LockerListItemViewModel, IInaccessibleLockerSideBarItemViewModel
    {
        private readonly ILockerDialogService _lockerDialogService;

        public override LockerListItemType Type => LockerListItemType.Inaccessible;

        public InaccessibleLockerSideBarItemViewModel(
            IEventAggregator eventAggregator,
            IMainAppLockerManager lockerManager,
            ILockerDialogService lockerDialogService,
            IEnumerable<ILocalLockerNotFoundMenuItemViewModel> menuItems,
            Locker locker
        ) : base(eventAggregator, lockerManager, locker)
        {
            _lockerDialogService = lockerDialogService;

            SetupContextMenu(menuItems);
        }

        /// <summary>
        /// The locker can't be opened, so the selection is refused once the dialog closes.
        /// </summary>
        public override async Task<bool> ValidateSelection()
        {
            await _lockerDialogService.ShowLockerUnavailableDialog(Value);
            return false;
        }

        /// <summary>
        /// Nothing of the entry follows the locker's updates.
        /// </summary>
        protected override void OnLockerUpdate() { }
    }
}
