/*
 * Picks a file explorer container from the file count, the locker id and whether the view is at
 * the locker root.
 */
using System;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.FileExplorer.Factories.Contracts;

public interface IFileExplorerContainerFactory
{
  IFileExplorerContainer GetFilesExplorerContainer(int filesCount, Guid lockerId, bool isInLockerRoot);
}
