/*
 * Change filter that converts the path to its tree form and passes the change only when
 * PathSanitizer cannot sanitize it.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
namespace EvriLix.FileSystem;
public class InvalidPathFilter : IFileChangeFilter
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    public InvalidPathFilter(ISyncRootPathProvider pathProvider, IFileOperationWrapper fileOperationWrapper)
    {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
    }
    public bool ShouldBeProcessed(FileOperationRequest change)
    {
        var normalisedPath = _pathProvider.ToTreePath(change.FilePath);
        // Whether a file exists at the path is handed to the sanitizer, so a directory or a
        // deleted file is checked as not a file.
        var isFile = _fileOperationWrapper.FileExists(change.FilePath);
        // We want to filter strings which can't / shouldn't be passed into the file index
        return !PathSanitizer.TrySanitizeFullPath(normalisedPath, isFile, out _);
    }
}
