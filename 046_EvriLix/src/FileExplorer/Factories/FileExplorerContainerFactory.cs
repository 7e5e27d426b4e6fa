using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.FileExplorer.Factories.Contracts;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.FileExplorer.Factories;

/// <summary>
/// Picks, among the registered containers, the last one that asks to be activated: a later
/// registration (the trash bin, the migration screens) is the more specific one, as a single
/// resolve of IFileExplorerContainer also gives the last one.
/// </summary>
[AppScope(Scope.Singleton, asInterface: true)]
public class FileExplorerContainerFactory : IFileExplorerContainerFactory
{
  private readonly IEnumerable<IFileExplorerContainer> _containers;

  public FileExplorerContainerFactory(IEnumerable<IFileExplorerContainer> containers)
  {
    _containers = containers;
  }

  public IFileExplorerContainer GetFilesExplorerContainer(int filesCount, Guid lockerId, bool isInLockerRoot)
    => _containers.LastOrDefault(container => container.ShouldBeActivated(filesCount, lockerId, isInLockerRoot));
}
