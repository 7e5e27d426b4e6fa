/*
 * Decides whether a file change request goes on to processing. A Dispose request, or a path for
 * which IsInRoot reports false, always passes. A path for which IsInRoot reports true passes only
 * when it currently exists as a directory.
 */
using EvriLix.FileSystem.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem.Services.FileChangeFilters;

internal class FileInRootFilter : IFileChangeFilter
{
    private readonly ISyncRootPathProvider _rootPathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public FileInRootFilter(
        ISyncRootPathProvider rootPathProvider,
        IFileOperationWrapper fileOperationWrapper
    )
    {
        _fileOperationWrapper = fileOperationWrapper;
        _rootPathProvider = rootPathProvider;
    }

    public bool ShouldBeProcessed(FileOperationRequest change)
    {
        if (change.OperationType == FileOperation.Dispose)
            return true;

        if (!_rootPathProvider.IsInRoot(change.FilePath))
        {
            return true;
        }

        // So within the root, a file or a path that no longer exists is filtered out.
        return _fileOperationWrapper.DirectoryExists(change.FilePath);
    }
}
