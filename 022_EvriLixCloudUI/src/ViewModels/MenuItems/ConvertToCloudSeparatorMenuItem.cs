/*
 * Separator among the local locker menu items. Its visibility follows the same local-to-cloud
 * toggle as the convert item, so the two appear or hide together.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.CloudUI.ViewModels.MenuItems
{
    public class ConvertToCloudSeparatorMenuItem : LockerListMenuItemViewModel, ILocalLockerMenuItemViewModel, ISeparatorMenuItemViewModel
    {
        private readonly IFeatureToggleService _featureToggleService;
        public ConvertToCloudSeparatorMenuItem(IMainAppLockerManager lockerManager,
            IFeatureToggleService featureToggleService) : base(lockerManager)
        {
            _featureToggleService = featureToggleService;
        }
        /// <summary>
        /// OrderNo 15 sits just after the convert item (10).
        /// </summary>
        public override int OrderNo => 15;

        /// <summary>
        /// A separator has no label or action, so reading Header or invoking OnClickCommand throws
        /// NotSupportedException.
        /// </summary>
        public override string Header => throw new NotSupportedException();

        public override Task OnClickCommand() => throw new NotSupportedException();

        protected override void OnLockerUpdate() { }
        protected override async Task OnInitializeAsync(System.Threading.CancellationToken cancellationToken)
        {
            IsVisible = await _featureToggleService.IsLocalToCloudConvertEnabled();
        }
    }
}
