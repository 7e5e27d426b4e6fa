/*
 * Kind of item the sidebar info shows: default, file, folder or locker.
 */
namespace EvriLix.Sidebar.SideBarShared.Enums;

public enum InfoTypeStatusEnum
{
  Default,
  File,
  Folder,
  Locker
}
