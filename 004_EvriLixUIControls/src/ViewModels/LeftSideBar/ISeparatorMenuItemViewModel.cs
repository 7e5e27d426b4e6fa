using EvriLix.Data.Client.Contracts.MenuItems;

namespace EvriLix.UIControls.ViewModels.LeftSideBar
{
    /// <summary>
    /// A separator line in a locker's context menu: it has no header and no click.
    /// </summary>
    public interface ISeparatorMenuItemViewModel : IMenuItem
    {
    }
}
