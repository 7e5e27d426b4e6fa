/*
 * Permanent and soft deletion of explorer items; each asynchronously returns an array of explorer
 * items.
 */
using System.Threading.Tasks;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.CommandHandlers.Abstract;

public interface IExplorerItemDeleteCommandHandler
{
  Task<FileExplorerItem[]> Delete(FileExplorerItem[] items);

  Task<FileExplorerItem[]> SoftDelete(FileExplorerItem[] items);
}
