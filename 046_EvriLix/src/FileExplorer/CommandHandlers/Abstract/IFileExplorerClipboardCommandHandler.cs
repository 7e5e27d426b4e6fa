/*
 * Clipboard commands for file structure items: Cut and Copy take the items with their locker
 * container, while Paste takes only a destination folder and receives no items itself.
 */
using System.Threading.Tasks;
using EvriLix.Data.Contracts;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileExplorer.CommandHandlers.Abstract;

public interface IFileExplorerClipboardCommandHandler
{
  Task Cut(FileStructureItem[] items, ILockerContainer lockerContainer);

  Task Copy(FileStructureItem[] items, ILockerContainer lockerContainer);

  Task Paste(Folder destinationFolder);
}
