using EvriLix.Data.Client.Contracts.MenuItems;

namespace EvriLix.UIControls.ViewModels.LeftSideBar
{
    /// <summary>
    /// An entry of a cloud locker's context menu.
    /// </summary>
    public interface ICloudLockerMenuItemViewModel : IMenuItem
    {
    }
}
