namespace EvriLix.Data.Client.Contracts.MenuItems;

/// <summary>
/// An entry of the left side bar's own menu (not tied to a locker).
/// </summary>
public interface ILeftSideBarMenuItemViewModel : IMenuItem
{
}
