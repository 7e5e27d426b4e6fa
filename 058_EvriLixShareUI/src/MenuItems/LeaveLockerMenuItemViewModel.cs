/*
 * "Leave locker" context-menu item, at order 50. A click logs the event, then asks the access
 * service to leave Owner's locker. On each locker update, visibility is recomputed. The item is
 * shown only when cloud sharing is enabled, the user's permission is not owner, and the tray gRPC
 * service reports a User key type for that locker.
 */
using System.Threading.Tasks;
using EvriLix.Data.Client.Contracts;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Topics.LockerShare;

namespace EvriLix.ShareUI.MenuItems;

public class LeaveLockerMenuItemViewModel : LockerListMenuItemViewModel, ICloudLockerMenuItemViewModel
{
    private readonly ILockerAccessService _lockerAccessService;
    private readonly IFeatureToggleService _featureToggleService;
    private readonly ILockerShareEventsService _lockerShareEventsService;
    private readonly IShareStatusTrayGrpcService _shareStatusTrayGrpcService;

    public override int OrderNo => 50;
    public override string Header => Properties.Resources.LeaveLocker;

    public LeaveLockerMenuItemViewModel(IMainAppLockerManager lockerManager, IFeatureToggleService featureToggleService, ILockerAccessService lockerAccessService, ILockerShareEventsService lockerShareEventsService, IShareStatusTrayGrpcService shareStatusTrayGrpcService): base(lockerManager)
    {
        _featureToggleService = featureToggleService;
        _lockerAccessService = lockerAccessService;
        _lockerShareEventsService = lockerShareEventsService;
        IsEnabled = true;
        _shareStatusTrayGrpcService = shareStatusTrayGrpcService;
    }

    public override async Task OnClickCommand()
    {
        _lockerShareEventsService.ManageLeaveLockerFromContextMenu();
        // Owner is assumed to be set by the time the item can be clicked.
        await _lockerAccessService.LeaveLocker(Owner!.Value);
    }

    protected override void OnLockerUpdate()
    {
        // The task from SetFields is not awaited, so IsVisible changes after the asynchronous
        // checks finish, which is after this method has returned.
        SetFields();
    }

    private async Task SetFields()
    {
        // The && short-circuits, so Owner is read only when cloud sharing is enabled.
        var isVisible = await _featureToggleService.IsCloudShareEnabled() && Owner!.Value.Permission != Data.Enums.AclEnum.owner;
        if (isVisible)
        {
            // The gRPC query runs only when the first two checks passed, so it is skipped for
            // owners and when sharing is disabled.
            isVisible = await _shareStatusTrayGrpcService.GetActiveItemKeyType(Owner!.Value.LockerId) == Data.Enums.ShareType.User;
        }
        IsVisible = isVisible;
    }
}
