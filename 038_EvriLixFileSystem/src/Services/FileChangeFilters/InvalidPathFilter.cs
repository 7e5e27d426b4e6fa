/*
 * Lets a change through only when its path, converted to a tree path, cannot be sanitized. Changes
 * whose path sanitizes successfully return false and are filtered out.
 */
using EvriLix.FileSystem.Contracts;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem.Services.FileChangeFilters;

public class InvalidPathFilter : IFileChangeFilter
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public InvalidPathFilter(
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper
    )
    {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public bool ShouldBeProcessed(FileOperationRequest change)
    {
        var path = _pathProvider.ToTreePath(change.FilePath);
        // Whether a file currently exists at the local path is passed to the sanitizer as isFile,
        // so a directory or a missing path counts as not a file.
        var isFile = _fileOperationWrapper.FileExists(change.FilePath);

        return !PathSanitizer.TrySanitizeFullPath(path, isFile, out _);
    }
}
