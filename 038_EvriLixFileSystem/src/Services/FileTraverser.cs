/*
 * Walks a directory tree depth-first with an explicit stack, yielding files lazily and directories
 * on request. A directory that fails to enumerate is logged and treated as empty, so the rest of
 * the walk continues.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem.Services;

public class FileTraverser : IFileTraverser
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ILogger<FileTraverser> _logger;

    public FileTraverser(IFileOperationWrapper fileOperationWrapper, ILogger<FileTraverser> logger)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _logger = logger;
    }

    public IEnumerable<FileSystemItem> TraverseItems(string directoryPath, bool includeDirectories = false, bool skipInitialDirectory = false)
    {
        var directories = new Stack<string>();
        directories.Push(directoryPath);
        while (directories.Count > 0)
        {
            var currentDirectory = directories.Pop();

            // The flag is cleared on the next step, so only the starting directory can be skipped;
            // every directory popped later is yielded when includeDirectories is set.
            if (includeDirectories && !skipInitialDirectory)
            {
                yield return new FileSystemItem
                {
                    IsDirectory = true,
                    Path = currentDirectory
                };
            }

            skipInitialDirectory = false;

            // All files of a directory are yielded before any subdirectory is visited, and
            // subdirectories come off the stack in reverse enumeration order.
            foreach (var filePath in SafeEnumerable(() => _fileOperationWrapper.EnumerateFiles(currentDirectory)))
            {
                yield return new FileSystemItem
                {
                    IsDirectory = false,
                    Path = filePath
                };
            }

            foreach (var directory in SafeEnumerable(() => _fileOperationWrapper.EnumerateDirectories(currentDirectory)))
            {
                // Link targets are not followed, so a link back to an ancestor cannot loop
                // forever. Directories rejected here are neither walked nor yielded.
                if (!_fileOperationWrapper.HasLinkTarget(directory) && !PathSanitizer.IsGodModeDir(directory))
                {
                    directories.Push(directory);
                }
            }
        }
    }

    // Used for enumeration calls to ignore enumeration error and continue enumerating
    private IEnumerable<string> SafeEnumerable(Func<IEnumerable<string>> action)
    {
        try
        {
            // Only exceptions thrown by the call itself are caught; errors raised later while
            // iterating a lazy result are not.
            return action();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to enumerate a path");
            return [];
        }
    }
}
