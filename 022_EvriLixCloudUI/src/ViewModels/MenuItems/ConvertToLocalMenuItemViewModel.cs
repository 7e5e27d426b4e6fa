/*
 * Menu entry for cloud lockers that passes its owning locker to the same ConvertLockerType dialog
 * call used by the local-to-cloud item. Its visibility is read once from the cloud-to-local
 * feature toggle during initialization. It is enabled at construction and ignores locker updates.
 */
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.CloudUI.ViewModels.MenuItems
{
    public class ConvertToLocalMenuItemViewModel : LockerListMenuItemViewModel, ICloudLockerMenuItemViewModel
    {
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IFeatureToggleService _featureToggleService;

        /// <summary>
        /// OrderNo 20 places it after the sync settings item (10), the other cloud locker menu
        /// item.
        /// </summary>
        public override int OrderNo => 20;

        public override string Header => Strings.ConvertToLocalMenu;
        
        public ConvertToLocalMenuItemViewModel(
            IMainAppLockerManager lockerManager,
            IFeatureToggleService featureToggleService,
            ILockerDialogService lockerDialogService) : base(lockerManager)
        {
            _lockerDialogService = lockerDialogService;
            _featureToggleService = featureToggleService;
            IsEnabled = true;
        }
        
        public override async Task OnClickCommand()
        {
            await _lockerDialogService.ConvertLockerType(Owner.Value);
        }

        /// <summary>
        /// Left empty, so locker status changes do not alter this item's state here.
        /// </summary>
        protected override void OnLockerUpdate()
        {
        }

        protected override async Task OnInitializeAsync(System.Threading.CancellationToken cancellationToken)
        {
            IsVisible = await _featureToggleService.IsCloudToLocalConvertEnabled();
        }
    }
}
