/*
 * "Share locker" context-menu item, at order 60. A click logs the event and opens access
 * management for Owner's locker. SetFields shows the item when cloud sharing is enabled, and
 * disables it while the checksum fix manager reports the locker as broken. SetFields runs on
 * locker updates and on fix-started, fix-finished and broken-checksum messages. The handlers
 * ignore the message contents and re-check the current Owner's locker.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using EvriLix.Data.Client.Messages;
using EvriLix.Core.Contracts;
using EvriLix.Core.Topics.LockerShare;

namespace EvriLix.ShareUI.MenuItems;

public class ShareLockerMenuItemViewModel : LockerListMenuItemViewModel, ICloudLockerMenuItemViewModel,
    IHandle<LockerFixStartedMessage>, IHandle<LockerFixFinishedMessage>, IHandle<BrokenChecksumDetectedMessage>
{
    private readonly IFeatureToggleService _featureToggleService;
    private readonly ILockerShareEventsService _lockerShareEventsService;
    private readonly ILockerAccessService _lockerAccessService;
    private readonly ILockerChecksumFixManager _lockerChecksumFixManager;
    public override int OrderNo => 60;
    public override string Header => Properties.Resources.ShareLockerMenu;

    public ShareLockerMenuItemViewModel(IMainAppLockerManager lockerManager, 
        IFeatureToggleService featureToggleService, ILockerAccessService lockerAccessService,
        ILockerShareEventsService lockerShareEventsService, ILockerChecksumFixManager lockerChecksumFixManager) : base(lockerManager)
    {
        _lockerChecksumFixManager = lockerChecksumFixManager;
        _featureToggleService = featureToggleService;
        _lockerAccessService = lockerAccessService;
        _lockerShareEventsService = lockerShareEventsService;
        // Starts enabled; SetFields may disable it later.
        IsEnabled = true;
    }

    public override async Task OnClickCommand()
    {
        _lockerShareEventsService.ManageShareFromContextMenu();
        await _lockerAccessService.ManageAccess(Owner!.Value);
    }

    protected override void OnLockerUpdate()
    {
        // Not awaited, so the fields update after this method returns.
        SetFields();
    }

    private async Task SetFields()
    {
        IsVisible = await _featureToggleService.IsCloudShareEnabled();
        // Read after the feature-toggle await, so it reflects broken state at that moment.
        IsEnabled = !_lockerChecksumFixManager.IsLockerBroken(Owner!.Value.LockerId);
    }


    public Task HandleAsync(LockerFixStartedMessage message, CancellationToken cancellationToken)
    {
        // Returning SetFields' task lets the handler complete only after visibility and enabled
        // state are refreshed.
        return SetFields();
    }

    public Task HandleAsync(LockerFixFinishedMessage message, CancellationToken cancellationToken)
    {
        return SetFields();
    }

    public Task HandleAsync(BrokenChecksumDetectedMessage message, CancellationToken cancellationToken)
    {
        return SetFields();
    }
}
