/*
 * Separator entry at order 55, placing it between the leave (50) and share (60) menu items. It is
 * visible only when cloud sharing is enabled. Header and OnClickCommand throw
 * NotSupportedException, so nothing may read the label or invoke the command on this item.
 */
using System.Threading.Tasks;
using EvriLix.Data.Client.Contracts;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using EvriLix.Core.Contracts;

namespace EvriLix.ShareUI.Models.MenuItems;

public class ShareSeparatorMenuItemViewModel : LockerListMenuItemViewModel, ISeparatorMenuItemViewModel, ICloudLockerMenuItemViewModel
{
    private readonly IFeatureToggleService _featureToggleService;

    public ShareSeparatorMenuItemViewModel(IMainAppLockerManager lockerManager, IFeatureToggleService featureToggleService) : base(lockerManager)
    {
        _featureToggleService = featureToggleService;
    }
    
    public override int OrderNo => 55;
    public override string Header => throw new System.NotSupportedException();
    public override Task OnClickCommand() => throw new System.NotSupportedException();

    protected override void OnLockerUpdate()
    {
        // Not awaited; IsVisible is set when the feature-toggle check completes.
        SetFields();
    }
    
    private async Task SetFields()
    {
        IsVisible = await _featureToggleService.IsCloudShareEnabled();
    }
}
