/*
 * Change filter that always passes deletions and paths outside the sync root; any other path
 * inside the root passes only when a directory exists there.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
namespace EvriLix.FileSystem;
internal class FileInRootFilter : IFileChangeFilter
{
    private readonly ISyncRootPathProvider _rootPathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    public FileInRootFilter(ISyncRootPathProvider rootPathProvider, IFileOperationWrapper fileOperationWrapper)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _rootPathProvider = rootPathProvider;
    }
    public bool ShouldBeProcessed(FileOperationRequest change)
    {
        if (change.OperationType == FileOperation.Delete)
        {
            return true;
        }
        if (!_rootPathProvider.IsInRoot(change.FilePath))
        {
            return true;
        }
        // So a file path inside the root, or a path that no longer exists, returns false.
        return _fileOperationWrapper.DirectoryExists(change.FilePath);
    }
}
