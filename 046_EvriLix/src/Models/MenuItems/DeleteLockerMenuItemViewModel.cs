/*
 * A per-locker menu entry that opens the delete-locker modal for its owning locker. It starts
 * enabled and stays so; only its visibility changes. The base class's locker-update hook
 * recomputes visibility by asking the allowed-action service whether this locker may be deleted.
 */
using System.Threading.Tasks;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.Models.MenuItems;

public class DeleteLockerMenuItemViewModel : LockerListMenuItemViewModel,
    ICloudLockerMenuItemViewModel,
    ILocalLockerMenuItemViewModel,
    IOutdatedLockerMenuItemViewModel
{
    private readonly ILockerDialogService _lockerDialogService;
    private readonly ILockerAllowedActionService _lockerAllowedActionService;

    public override int OrderNo => 40;
    public override string Header => Strings.DeleteLockerMenu;
    public override string AutomationId => "DeleteCloudLockerMenuItem";

    public DeleteLockerMenuItemViewModel(
        ILockerDialogService lockerDialogService,
        IMainAppLockerManager lockerManager,
        ILockerAllowedActionService lockerAllowedActionService
    ) : base(lockerManager)
    {
        _lockerDialogService = lockerDialogService;
        _lockerAllowedActionService = lockerAllowedActionService;

        // Set once here; nothing in this class disables the item later.
        IsEnabled = true;
    }

    public override async Task OnClickCommand()
    {
        await _lockerDialogService.OpenDeleteLockerModal(Owner.Value);
    }

    protected override void OnLockerUpdate()
    {
        SetFields();
    }

    private void SetFields()
    {
        // Visibility is refreshed only on locker updates, because this class handles no fix or
        // checksum messages.
        IsVisible = _lockerAllowedActionService.CanDeleteLocker(Owner.Value);
    }
}
