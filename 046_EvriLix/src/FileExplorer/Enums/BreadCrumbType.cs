/*
 * Kinds of breadcrumb entry: local or cloud locker, folder, no lockers, or trash bin.
 */
namespace EvriLix.FileExplorer.Enums;

public enum BreadCrumbType
{
  LocalLocker,
  CloudLocker,
  Folder,
  NoLockers,
  TrashBin
}
