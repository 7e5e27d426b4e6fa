/*
 * Enumerates the items under a directory; flags add directories to the results and leave out the
 * starting directory.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.FileSystem;

public interface IFileTraverser
{
    IEnumerable<FileSystemItem> TraverseItems(string directoryPath, bool includeDirectories = false, bool skipInitialDirectory = false);
}
