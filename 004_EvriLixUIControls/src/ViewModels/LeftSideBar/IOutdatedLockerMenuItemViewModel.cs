using EvriLix.Data.Client.Contracts.MenuItems;

namespace EvriLix.UIControls.ViewModels.LeftSideBar
{
    /// <summary>
    /// An entry of the context menu of a locker whose version is outdated.
    /// </summary>
    public interface IOutdatedLockerMenuItemViewModel : IMenuItem
    {
    }
}
