/*
 * Switches explorer items between local and offloaded states, with one asynchronous call per
 * direction.
 */
using System.Threading.Tasks;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.CommandHandlers.Abstract;

public interface IExplorerItemOnloadOffloadCommandHandler
{
  Task MakeLocal(FileExplorerItem[] items);

  Task MakeOffloaded(FileExplorerItem[] items);
}
