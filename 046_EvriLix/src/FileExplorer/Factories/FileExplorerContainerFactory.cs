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
/// resolve of IFileExplorerContainer also gives the last one. The containers are taken lazily: the
/// file explorer's item-opening handler takes this factory.
/// </summary>
[AppScope(Scope.Singleton, asInterface: true)]
public class FileExplorerContainerFactory : IFileExplorerContainerFactory
{
  private readonly Lazy<IEnumerable<IFileExplorerContainer>> _containers;

  public FileExplorerContainerFactory(Lazy<IEnumerable<IFileExplorerContainer>> containers)
  {
    _containers = containers;
  }

  public IFileExplorerContainer GetFilesExplorerContainer(int filesCount, Guid lockerId, bool isInLockerRoot)
    => _containers.Value.LastOrDefault(container => container.ShouldBeActivated(filesCount, lockerId, isInLockerRoot));
}
