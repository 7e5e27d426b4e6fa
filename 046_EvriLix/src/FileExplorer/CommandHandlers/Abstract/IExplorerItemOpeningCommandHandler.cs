/*
 * Opens an explorer item's file and reports a FileActionStatus, offers an open-with choice, or
 * shows the item in its folder.
 */
using System.Threading.Tasks;
using EvriLix.Data.Client.Enums;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.CommandHandlers.Abstract;

public interface IExplorerItemOpeningCommandHandler
{
  Task<FileActionStatus> OpenFile(FileExplorerItem explorerItem);

  Task OpenFileWith(FileExplorerItem explorerItem);

  Task ShowInFolder(FileExplorerItem explorerItem);
}
