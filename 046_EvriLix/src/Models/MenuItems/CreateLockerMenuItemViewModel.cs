/*
 * A fixed left-sidebar menu entry that opens the new-locker dialog when clicked and tags the
 * request as coming from the left sidebar. Its display properties are constants, so nothing here
 * changes after construction.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;

namespace EvriLix.Models.MenuItems;

public class CreateLockerMenuItemViewModel : ILeftSideBarMenuItemViewModel
{
    private readonly ILockerDialogService _lockerDialogService;

    /// <summary>
    /// Nothing here adds to this collection, so the entry has no submenu items.
    /// </summary>
    public BindableCollection<IMenuItem> Children { get; } = new BindableCollection<IMenuItem>();

    public int OrderNo => 10;
    public string Header => Strings.NewLocker;
    public bool IsVisible => true;
    public bool IsEnabled => true;
    public bool IsChecked => false;
    public bool IsCheckable => false;
    public string AutomationId => null;
    public System.Windows.Media.ImageSource Icon => null;

    public CreateLockerMenuItemViewModel(ILockerDialogService lockerDialogService)
    {
        _lockerDialogService = lockerDialogService;
    }

    public async Task OnClickCommand()
    {
        // The dialog service receives only the source tag; no locker is involved because the
        // locker does not exist yet.
        await _lockerDialogService.ShowCreateNewLockerDialog(LockerSource.LeftSideBar);
    }
}
