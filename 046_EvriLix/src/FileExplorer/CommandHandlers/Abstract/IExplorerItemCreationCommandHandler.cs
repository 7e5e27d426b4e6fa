/*
 * Creates a new folder in the locker given by its id, receiving the existing explorer items
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.CommandHandlers.Abstract;

public interface IExplorerItemCreationCommandHandler
{
  Task CreateNewFolder(Guid lockerId, ICollection<FileExplorerItem> existingItems);
}
