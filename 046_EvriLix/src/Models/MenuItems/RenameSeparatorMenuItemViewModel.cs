/*
 * A separator entry in a locker's menu at position 25, shown only when ILockerAllowedActionService
 * allows renaming the owning locker; visibility is recomputed on every locker update.
 */
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Lockers;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using System;
using System.Threading.Tasks;

namespace EvriLix.Models.MenuItems
{
    public class RenameSeparatorMenuItemViewModel : LockerListMenuItemViewModel, ISeparatorMenuItemViewModel, ICloudLockerMenuItemViewModel
    {
        private readonly ILockerAllowedActionService _lockerAllowedActionService;
        public override int OrderNo => 25;
        /// <summary>
        /// Separators have no text or action: reading Header or invoking OnClickCommand throws
        /// NotSupportedException.
        /// </summary>
        public override string Header => throw new NotSupportedException();

        public override Task OnClickCommand() => throw new NotSupportedException();

        public RenameSeparatorMenuItemViewModel(IMainAppLockerManager lockerManager, ILockerAllowedActionService lockerAllowedActionService) : base(lockerManager)
        {
            _lockerAllowedActionService = lockerAllowedActionService;
        }

        protected override void OnLockerUpdate()
        {
            SetFields();
        }

        private void SetFields()
        {
            // Owner must be set by the time an update arrives.
            IsVisible = _lockerAllowedActionService.CanRenameLocker(Owner!.Value);
        }
    }
}
