using System.Collections.Generic;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Contracts;

/// <summary>
/// Simple summary helper that provides information about all mounted files or folders.
/// </summary>
internal interface IMountInfoRetriever
{
    /// <summary>
    /// Enumerates all mount directory item info in the physical EvriLix directory.
    /// </summary>
    /// <param name="withFileIds">Determines if the file IDs in the EvriLix file system should also be returned.</param>
    /// <returns><see cref="MountInfo"/> instance containing ALL file system item data and file IDs.</returns>
    MountInfo GetMountInfo(bool withFileIds = true);

    /// <summary>
    /// Enumerates all items with the path disposition of the EvriLix physical directory.
    /// </summary>
    /// <returns>Flat collection of <see cref="FileSystemItem"/>(s)</returns>
    IEnumerable<FileSystemItem> EnumerateItems();
}
