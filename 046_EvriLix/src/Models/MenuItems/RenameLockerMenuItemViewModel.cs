/*
 * A per-locker menu entry that starts a rename of its locker through the rename service, passing
 * the owner itself rather than its value. Visibility depends on whether the allowed-action service
 * permits renaming this locker. The item is enabled only while the checksum fix manager does not
 * report the locker as broken. Both values are recomputed on locker updates and on fix-started,
 * fix-finished and broken-checksum messages.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Languages;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.Models.MenuItems;

public class RenameLockerMenuItemViewModel : LockerListMenuItemViewModel,
    ICloudLockerMenuItemViewModel,
    ILocalLockerMenuItemViewModel,
    IHandle<LockerFixStartedMessage>,
    IHandle<LockerFixFinishedMessage>,
    IHandle<BrokenChecksumDetectedMessage>
{
    private readonly ILockerAllowedActionService _lockerAllowedActionService;
    private readonly ILockerListItemRenameService _lockerListItemRenameService;
    private readonly ILockerChecksumFixManager _lockerChecksumFixManager;

    public override int OrderNo => 30;
    public override string Header => Strings.RenameLockerMenu;
    public override string AutomationId => "RenameCloudLockerMenuItem";

    public RenameLockerMenuItemViewModel(
        ILockerListItemRenameService lockerListItemRenameService,
        IMainAppLockerManager lockerManager,
        ILockerAllowedActionService lockerAllowedActionService,
        ILockerChecksumFixManager lockerChecksumFixManager
    ) : base(lockerManager)
    {
        _lockerChecksumFixManager = lockerChecksumFixManager;
        _lockerListItemRenameService = lockerListItemRenameService;
        _lockerAllowedActionService = lockerAllowedActionService;

        IsEnabled = true;
    }

    /// <summary>
    /// RenameInitialize is called synchronously, so the command returns an already completed task.
    /// </summary>
    public override Task OnClickCommand()
    {
        _lockerListItemRenameService.RenameInitialize(Owner);
        return Task.CompletedTask;
    }

    protected override void OnLockerUpdate()
    {
        SetFields();
    }

    private void SetFields()
    {
        IsVisible = _lockerAllowedActionService.CanRenameLocker(Owner.Value);
        // The fix item is disabled only while a fix runs, but rename is disabled for as long as
        // the locker is broken. A broken locker under repair therefore keeps this item disabled
        // until it is no longer reported broken.
        IsEnabled = !_lockerChecksumFixManager.IsLockerBroken(Owner.Value.LockerId);
    }

    /// <summary>
    /// The message contents are ignored; each message only re-reads both services.
    /// </summary>
    public Task HandleAsync(LockerFixStartedMessage message, CancellationToken cancellationToken)
    {
        SetFields();

        return Task.CompletedTask;
    }

    public Task HandleAsync(LockerFixFinishedMessage message, CancellationToken cancellationToken)
    {
        SetFields();

        return Task.CompletedTask;
    }

    public Task HandleAsync(BrokenChecksumDetectedMessage message, CancellationToken cancellationToken)
    {
        SetFields();

        return Task.CompletedTask;
    }
}
