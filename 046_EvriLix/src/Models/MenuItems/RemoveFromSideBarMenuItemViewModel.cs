/*
 * A per-locker menu entry that removes a locker from the sidebar list through the delete service,
 * identifying it by its path. It is always visible and enabled, and its update hook does nothing.
 * If removal fails, the returned error text is shown in a warning dialog.
 */
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.UIControls.ViewModels.LeftSideBar;

namespace EvriLix.Models.MenuItems;

public class RemoveFromSideBarMenuItemViewModel : LockerListMenuItemViewModel,
    ILocalLockerMenuItemViewModel,
    ILocalLockerNotFoundMenuItemViewModel
{
    private readonly ILockerDeleteService _lockerDeleteService;
    private readonly IMessageDialogService _messageDialogService;

    public override int OrderNo => 50;
    public override string Header => Strings.RemoveFromSidebarMenu;

    public RemoveFromSideBarMenuItemViewModel(
        IMainAppLockerManager lockerManager,
        ILockerDeleteService lockerDeleteService,
        IMessageDialogService messageDialogService
    ) : base(lockerManager)
    {
        _lockerDeleteService = lockerDeleteService;
        _messageDialogService = messageDialogService;

        IsVisible = true;
        IsEnabled = true;
    }

    public override async Task OnClickCommand()
    {
        // The result carries a success flag and an error text; only the failure case is acted on
        // here.
        var result = await _lockerDeleteService.RemoveLockerFromList(Owner.Value.Path);

        if (result.Success == false)
        {
            _messageDialogService.ShowWarningMessage(result.Error, Strings.Warning);
        }
    }

    /// <summary>
    /// Left empty so the always-visible, always-enabled state set in the constructor is kept across
    /// locker updates.
    /// </summary>
    protected override void OnLockerUpdate()
    {
    }
}
