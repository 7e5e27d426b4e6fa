/*
 * Scope of a sidebar icon refresh: the locker, one item, or several items.
 */
namespace EvriLix.Sidebar.SelectedItemInfo.Enums;

public enum SidebarIconRefreshType
{
  Locker,
  Single,
  Multi
}
