/*
 * Scans the sync root and splits the entries found. Entries that IsInRoot accepts and that are
 * existing directories become lockers. Entries that IsInRoot rejects become items, and in-root
 * files land in neither list. With withFileIds set, it also collects the placeholder ids of both
 * lists into a set. EnumerateItems traverses again separately and returns only the entries
 * IsInRoot rejects.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class MountInfoRetriever : IMountInfoRetriever
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ILogger<MountInfoRetriever> _logger;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileTraverser _fileTraverser;

    public MountInfoRetriever(IFileOperationWrapper fileOperationWrapper,
        ISyncRootPathProvider pathProvider,
        ILogger<MountInfoRetriever> logger,
        ICloudFilterApi cloudFilterApi,
        IFileTraverser fileTraverser)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _fileTraverser = fileTraverser;
        _pathProvider = pathProvider;
        _cloudFilterApi = cloudFilterApi;
        _logger = logger;
    }

    public MountInfo GetMountInfo(bool withFileIds = true)
    {
        string rootPath = _pathProvider.GetRootPath().ToString();

        // ToArray materialises the traversal once, so both filters below reuse the same scan.
        FileSystemItem[] allItems = _fileTraverser.TraverseItems(rootPath, includeDirectories: true).ToArray();

        FileSystemItem[] allLockers = allItems
            .Where(x => _pathProvider.IsInRoot(x) && _fileOperationWrapper.DirectoryExists(x))
            .ToArray();

        FileSystemItem[] itemPaths = allItems
            .Where(x => !_pathProvider.IsInRoot(x)).ToArray();

        // When withFileIds is false this stays empty, so callers get an empty set, never null.
        HashSet<Guid> fileIds = [];

        if (withFileIds)
        {
            // Entries without a placeholder, or whose lookup throws, yield null and are dropped.
            // Duplicate ids collapse into one set entry.
            fileIds = itemPaths
                .Concat(allLockers)
                .Select(GetFileId)
                .Where(x => x.HasValue).Select(x => x!.Value)
                .ToHashSet();
        }

        return new MountInfo
        {
            FileIds = fileIds,
            LockerPaths = allLockers,
            ItemPaths = itemPaths
        };
    }

    public IEnumerable<FileSystemItem> EnumerateItems()
    {
        // The Where filter is deferred, so it runs again each time the result is enumerated.
        return _fileTraverser.TraverseItems(_pathProvider.GetRootPath().ToString(), true, true).Where(x => !_pathProvider.IsInRoot(x));
    }

    private Guid? GetFileId(FileSystemItem path)
    {
        try
        {
            // The ?. operator turns a missing placeholder into null instead of throwing.
            return _cloudFilterApi.GetBasicPlaceholderInfo(path)?.FileIdentity.Id;
        }
        catch (Exception ex)
        {
            // A failed lookup is logged at debug level only, and the entry contributes no id.
            _logger.LogDebug(ex, "Failed getting placeholder information for `{Path}`", path.Path);
            return null;
        }
    }
}
