/*
 * Lazily walks a directory tree depth-first with an explicit stack, yielding each file and, on
 * request, each directory as a FileSystemItem. A listing failure is logged and treated as empty,
 * so one unreadable folder does not end the walk. Directories that have a link target or match
 * PathSanitizer.IsGodModeDir are neither yielded nor entered.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem;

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
        var directoriesToVisit = new Stack<string>();
        directoriesToVisit.Push(directoryPath);
        while (directoriesToVisit.Count > 0)
        {
            var currentDirectory = directoriesToVisit.Pop();
            // A directory is yielded before its own files; because subdirectories are popped
            // last-pushed-first, siblings are visited in reverse enumeration order.
            if (includeDirectories && !skipInitialDirectory)
            {
                yield return new FileSystemItem { IsDirectory = true, Path = currentDirectory };
            }

            // Clearing the flag after the first pop means only the starting directory can be
            // skipped, never a subdirectory.
            skipInitialDirectory = false;

            var filesEnumerable = SafeEnumerable(() => _fileOperationWrapper.EnumerateFiles(currentDirectory));
            foreach (var filePath in filesEnumerable)
            {
                yield return new FileSystemItem { IsDirectory = false, Path = filePath };
            }

            var directories = SafeEnumerable(() => _fileOperationWrapper.EnumerateDirectories(currentDirectory));
            foreach (var directory in directories)
            {
                // Skip symbolic links to avoid infinite loops
                if (_fileOperationWrapper.HasLinkTarget(directory) ||
                    PathSanitizer.IsGodModeDir(directory))
                {
                    continue;
                }

                directoriesToVisit.Push(directory);
            }
        }
    }

    /// <summary>
    /// Catches only exceptions thrown while obtaining the sequence from action; exceptions raised
    /// later, while the caller iterates the returned sequence, are not caught here.
    /// </summary>
    private IEnumerable<string> SafeEnumerable(Func<IEnumerable<string>> action)
    {
        try
        {
            return action();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to enumerate a path");
        }

        return [];
    }
}
