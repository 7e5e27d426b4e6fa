/*
 * Yields file system items under a directory path; directories are left out unless
 * includeDirectories is true.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IFileTraverser
{
    IEnumerable<FileSystemItem> TraverseItems(
        string directoryPath,
        bool includeDirectories = false,
        bool skipInitialDirectory = false);
}
