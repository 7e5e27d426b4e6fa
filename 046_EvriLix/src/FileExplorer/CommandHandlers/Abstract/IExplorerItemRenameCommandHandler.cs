/*
 * Rename steps for an explorer item: StartRename and CancelRename are synchronous, while
 * SubmitRename is asynchronous and also receives the existing items collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.CommandHandlers.Abstract;

public interface IExplorerItemRenameCommandHandler
{
  void StartRename(FileExplorerItem explorerItem);

  void CancelRename(FileExplorerItem explorerItem);

  Task SubmitRename(FileExplorerItem explorerItem, ICollection<FileExplorerItem> existingItems);
}
