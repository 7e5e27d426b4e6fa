/*
 * Menu entry for local lockers that passes its owning locker to the locker dialog service's type
 * conversion. Its visibility is read once from the local-to-cloud feature toggle during
 * initialization. It is enabled at construction and does not react to locker updates.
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
    public class ConvertToCloudMenuItemViewModel : LockerListMenuItemViewModel, ILocalLockerMenuItemViewModel
    {
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IFeatureToggleService _featureToggleService;

        public ConvertToCloudMenuItemViewModel
        (
            IMainAppLockerManager lockerManager,
            IFeatureToggleService featureToggleService,
            ILockerDialogService lockerDialogService) : base(lockerManager)
        {
            _lockerDialogService = lockerDialogService;
            _featureToggleService = featureToggleService;
            IsEnabled = true;
        }

        /// <summary>
        /// OrderNo 10 places it before the separator item (15) registered under the same interface
        /// when items are ordered by OrderNo.
        /// </summary>
        public override int OrderNo => 10;

        public override string Header => Strings.ConvertToCloudMenu;

        public override async Task OnClickCommand()
        {
            await _lockerDialogService.ConvertLockerType(Owner.Value);
        }

        /// <summary>
        /// Nothing is recomputed on locker changes, so visibility and enabled state stay as set at
        /// construction and initialization.
        /// </summary>
        protected override void OnLockerUpdate()
        {
        }

        protected override async Task OnInitializeAsync(System.Threading.CancellationToken cancellationToken)
        {
            IsVisible = await _featureToggleService.IsLocalToCloudConvertEnabled();
        }
    }
}
