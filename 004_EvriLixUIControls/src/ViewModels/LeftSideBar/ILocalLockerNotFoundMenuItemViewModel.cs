using EvriLix.Data.Client.Contracts.MenuItems;

namespace EvriLix.UIControls.ViewModels.LeftSideBar
{
    /// <summary>
    /// An entry of the context menu of a local locker whose folder is missing.
    /// </summary>
    public interface ILocalLockerNotFoundMenuItemViewModel : IMenuItem
    {
    }
}
