/*
 * Screens file change requests before processing and returns false to drop them. It drops
 * temporary files, Delete requests for a path that still exists as a directory, items that are
 * hidden or lie under a hidden folder, and items with a link target. A path that no longer exists
 * passes at once. Hidden flags for each path checked are kept in a dictionary for the life of the
 * instance, so each folder's flag is read from disk once.
 */
using EvriLix.FileSystem.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using System;
using System.Collections.Generic;
using System.IO;

namespace EvriLix.FileSystem.Services.FileChangeFilters;

internal class IgnoredContentFilter : IFileChangeFilter
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _syncRootPathProvider;

    /// <summary>
    /// Keyed by full path, and entries are never removed, so a flag read earlier is reused even if
    /// the folder's attribute later changes.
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
            return false;

        var fileInfo = _fileOperationWrapper.GetFileInfo(change.FilePath);

        if (!fileInfo.Exists)
            return true;

        if (fileInfo.Attributes.HasFlag(FileAttributes.Directory) && change.OperationType == FileOperation.Delete)
            return false;

        if (IsHidden(change))
            return false;

        // Only items without a LinkTarget pass, so links are dropped here.
        return fileInfo.LinkTarget == null;
    }

    private bool IsHidden(FileOperationRequest change)
    {
        // Dispose requests skip the ancestor walk entirely.
        if (change.OperationType == FileOperation.Dispose)
            return false;

        var folderPath = change.FilePath;
        var rootPath = _syncRootPathProvider.GetRootPath();

        int idx;
        // Walks upward one backslash at a time, starting with the item itself. For example, with
        // root C:\R and path C:\R\A\f.txt, it checks C:\R\A\f.txt, then C:\R\A, and stops at C:\R,
        // which is never checked itself.
        while (folderPath != rootPath)
        {
            idx = folderPath.LastIndexOf('\\');
            // A path without a backslash ends the walk as not hidden; this happens when the path
            // never reaches the root.
            if (idx == -1)
                return false;

            var parentPath = folderPath[..idx];

            if (!_hiddenItemsCache.TryGetValue(folderPath, out var isHidden))
            {
                isHidden = _fileOperationWrapper.IsHidden(folderPath);
                _hiddenItemsCache.Add(folderPath, isHidden);
            }

            if (isHidden)
                return true;

            folderPath = parentPath;
        }

        return false;
    }
}
