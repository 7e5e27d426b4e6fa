using EvriLix.Data.Client.Contracts.MenuItems;

namespace EvriLix.UIControls.ViewModels.LeftSideBar
{
    /// <summary>
    /// A child of the sync settings entry of a cloud locker's context menu.
    /// </summary>
    public interface ISyncSettingsMenuItemViewModel : IMenuItem
    {
    }
}
