using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
namespace EvriLix.FileSystem;
internal class IgnoredContentFilter : IFileChangeFilter
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    /// <summary>
    /// Maps a path to its hidden state. Entries are added once and never removed or refreshed, so a
    /// later attribute change on a cached path is not seen by this instance.
    /// </summary>
    private readonly Dictionary<string, bool> _hiddenItemsCache = new();
    public IgnoredContentFilter(IFileOperationWrapper fileOperationWrapper, ISyncRootPathProvider syncRootPathProvider)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _syncRootPathProvider = syncRootPathProvider;
    }
    public bool ShouldBeProcessed(FileOperationRequest change)
    {
        if (FileSystemHelper.IsTemporaryFile(change.FilePath))
        {
            // * File is temporary - process update when permanent file created
            return false;
        }
        var fileInfo = _fileOperationWrapper.GetFileInfo(change.FilePath);
        if (!fileInfo.Exists)
        {
            // * Process nonexistent files to sync deletions
            return true;
        }
        if (fileInfo.Attributes.HasFlag(FileAttributes.Directory) && change.OperationType == FileOperation.Changed)
        {
            // * Ignore directories' attribute changes
            return false;
        }
        if (IsHidden(change))
        {
            // * Hidden file or has a hidden parent
            return false;
        }
        return fileInfo.LinkTarget == null; // * Process if it is not a reparse point/symbolic link
    }
    private bool IsHidden(FileOperationRequest change)
    {
        if (change.OperationType == FileOperation.Delete)
        {
            // * Cannot read attributes of deleted files
            return false;
        }
        var path = change.FilePath;
        var syncRootPath = _syncRootPathProvider.GetRootPath().ToString();
        // Comparison is an exact string match with the root path, and the root itself is never
        // checked. For root `R` and change `R\a\b.txt`, the loop checks `R\a\b.txt`, then `R\a`,
        // and stops at `R`. A path outside the root walks up until no backslash is left.
        while (path != syncRootPath)
        {
            var slashIndex = path.LastIndexOf('\\');
            if (slashIndex == -1)
            {
                // * No more parents
                return false;
            }
            // * Move up through the parents
            var parentPath = path.Substring(0, slashIndex);
            // The current path is checked, not its parent, so the file itself is tested before any
            // of its parents.
            if (!_hiddenItemsCache.TryGetValue(path, out var isHidden))
            {
                isHidden = _fileOperationWrapper.IsHidden(path);
                _hiddenItemsCache.Add(path, isHidden);
            }
            if (isHidden)
            {
                // * File is hidden or it has a hidden parent
                return true;
            }
            path = parentPath;
        }
        // * No hidden files found
        return false;
    }
}
