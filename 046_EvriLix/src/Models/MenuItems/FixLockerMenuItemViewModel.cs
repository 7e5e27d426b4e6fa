/*
 * A per-locker menu entry that starts a checksum fix for its locker. Its state comes from the
 * checksum fix manager: it is shown only while the locker is reported broken, and disabled while a
 * fix for it is running. The state is recomputed on locker updates and whenever a fix-started,
 * fix-finished or broken-checksum message is handled, so the entry follows the fix lifecycle.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Languages;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.Models.MenuItems;

public class FixLockerMenuItemViewModel : LockerListMenuItemViewModel,
    ICloudLockerMenuItemViewModel,
    IHandle<LockerFixStartedMessage>,
    IHandle<LockerFixFinishedMessage>,
    IHandle<BrokenChecksumDetectedMessage>
{
    private readonly ILockerChecksumFixManager _lockerChecksumFixManager;
    private readonly IEventAggregator _eventAggregator;

    public override int OrderNo => 70;
    public override string Header => Strings.FixItemsLabel;
    public override string AutomationId => Strings.FixBrokenChecksumLockerMenuItemAutomationId;

    public FixLockerMenuItemViewModel(
        IMainAppLockerManager lockerManager,
        ILockerChecksumFixManager lockerChecksumFixManager,
        IEventAggregator eventAggregator
    ) : base(lockerManager)
    {
        _eventAggregator = eventAggregator;
        _lockerChecksumFixManager = lockerChecksumFixManager;
    }

    public override async Task OnClickCommand()
    {
        // The fix is keyed by the locker id, not by its path.
        await _lockerChecksumFixManager.StartLockerFix(Owner.Value.LockerId);
    }

    protected override void OnLockerUpdate()
    {
        SetFields();
    }

    private void SetFields()
    {
        // Example: a broken locker that is being fixed gives a visible but disabled item. Once the
        // fix finishes and the locker is no longer reported broken, the item hides.
        IsVisible = _lockerChecksumFixManager.IsLockerBroken(Owner.Value.LockerId);
        IsEnabled = !_lockerChecksumFixManager.IsLockerBeingFixed(Owner.Value.LockerId);
    }

    /// <summary>
    /// The message contents are ignored; each of the three messages only triggers a fresh read of
    /// the manager's state.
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
