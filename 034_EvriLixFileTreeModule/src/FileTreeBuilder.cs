/*
 * Builds the in-memory file tree from the repository's lockers: one shared root node plus one
 * subtree per locker, with node paths made from the locker name and each item's relative path.
 * Build sorts the lockers, calls MakeLockerNamesUnique on that order, then merges each locker's
 * id-keyed ProcessLocker result into a dictionary that also holds the root. ProcessLocker links
 * nodes to parents by path and throws on repeated ids or missing parents, so one bad locker aborts
 * the whole build.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace EvriLix.FileTreeModule;

internal partial class FileTreeBuilder : IFileTreeBuilder
{
    private readonly ILockersRepository _lockerRetriever;
    private readonly ICloudFilterApi _cfApi;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _operationWrapper;
    private readonly IExceptionHandler<FileTreeBuilder> _exceptionHandler;
    private readonly ILogger<FileTreeBuilder> _logger;

    public FileTreeBuilder(ILockersRepository lockerRetriever, ICloudFilterApi cfApi, IPathHashConverter pathHashConverter, ISyncRootPathProvider pathProvider, IFileOperationWrapper operationWrapper, IExceptionHandler<FileTreeBuilder> exceptionHandler, ILogger<FileTreeBuilder> logger)
    {
        _lockerRetriever = lockerRetriever;
        _cfApi = cfApi;
        _pathHashConverter = pathHashConverter;
        _pathProvider = pathProvider;
        _operationWrapper = operationWrapper;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    public async Task<IDictionary<Guid, FileTreeNode>> Build()
    {
        // Keyed by node id; Add below throws on a repeated id, so two lockers sharing a node id
        // fail the build rather than one replacing the other.
        var fileTreeNodes = new Dictionary<Guid, FileTreeNode>();

        // ordered by name before assigning path in ProcessLocker
        var lockers = (await _lockerRetriever.GetLockers())
            .OrderBy(l => l.Name)
            .ThenBy(l => l.Id)
            .ToArray();

        // The root is registered only here; ProcessLocker skips the empty path, so its results
        // never add the root a second time.
        var root = GetRoot();
        fileTreeNodes.Add(root.Id, root);

        MakeLockerNamesUnique(lockers);

        foreach (var locker in lockers)
        {
            try
            {
                foreach (var (id, node) in ProcessLocker(locker, root))
                {
                    fileTreeNodes.Add(id, node);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to process locker `{LockerId}`. File tree structure is probably corrupted.", locker.Id);
                // Rethrown after logging, so Build never returns a partial tree.
                throw;
            }
        }

        return fileTreeNodes;
    }

    /// <summary>
    /// Maps each locker id to a tree path for top-level directories under the sync root that carry
    /// a cloud tag and placeholder info whose identity id equals its locker id. A failure on one
    /// directory is reported as info and the scan continues. If two directories carry the same
    /// locker id, the later one wins.
    /// </summary>
    private Dictionary<Guid, string> GetPresentLockerNames()
    {
        var directories = _operationWrapper.EnumerateDirectories(_pathProvider.GetRootPath());
        var foundLockeNames = new Dictionary<Guid, string>();
        foreach (var directory in directories)
        {
            try
            {
                using var directoryHandle = _operationWrapper.OpenHandle(directory, DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete, false);
                if (!_cfApi.HasCloudTag(directoryHandle))
                    continue;
                var tagInfo = _cfApi.TryGetBasicPlaceholderInfo(directoryHandle);
                if (tagInfo is null)
                    continue;

                // We found an explicit locker directory
                if (tagInfo.FileIdentity.LockerId != tagInfo.FileIdentity.Id)
                    continue;

                foundLockeNames[tagInfo.FileIdentity.LockerId] = _pathProvider.ToTreePath(directory);
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsInfo(e);
            }
        }

        return foundLockeNames;
    }

    /// <summary>
    /// The root has an empty path, no parent, and ROOT_ID as both id and locker id. It is static so
    /// FileTreeManager can use it as a placeholder before any build.
    /// </summary>
    public static FileTreeNode GetRoot() =>
        new()
        {
            Path = "",
            Parent = null,
            Id = FileTreeConstants.ROOT_ID,
            LockerId = FileTreeConstants.ROOT_ID,
            ModTime = 1,
        };

    /// <summary>
    /// Build a subtree of <see cref="FileTreeNode"/> for a single <see cref="Locker"/>.
    /// </summary>
    /// <param name="locker">The <see cref="Locker"/> from which the subtree will be built.</param>
    /// <param name="root">Root of the main tree.</param>
    /// <returns>Built subtree hashed with <see cref="Guid"/></returns>
    private Dictionary<Guid, FileTreeNode> ProcessLocker(Locker locker, FileTreeNode root)
    {
        // Keyed by resolved path. The first node to claim a path wins and later ones are dropped
        // with a warning. The root is appended last under the empty path so top-level nodes find a
        // parent in the second pass.
        var treeNodes = new Dictionary<string, FileTreeNode>();

        foreach (var node in locker.Files
            .Select(file => Mapper.ToNode(file, locker.Id) with { Path = GetPath(file, locker.Name) })
            .Append(root))
        {
            var added = treeNodes.TryAdd(node.Path, node);

            if (!added)
            {
                _logger.LogWarning("Dropping `{path}`: another item in the same locker already resolved to that path.", _pathHashConverter.GetHashedPath(node.Path));
            }
        }

        var result = new Dictionary<Guid, FileTreeNode>();
        foreach (var (path, node) in treeNodes)
        {
            if (path == "")
                continue;

            // Two distinct paths carrying the same id within talleto is treated as fatal.
            if (!result.TryAdd(node.Id, node))
            {
                throw new DuplicateTreeNodeIdException(node.Id, node.LockerId);
            }

            // Trailing slashes are trimmed before splitting. For example, "Docs/a.txt" gives
            // splitAt 4, parent "Docs" and name "a.txt", and a path with no slash gets the root as
            // parent. Lookups use the completed path map, so iteration order does not matter.
            var splitAt = path.TrimEnd('/').LastIndexOf('/');
            var parentPath = splitAt != -1 ? path[..splitAt] : "";
            var itemName = splitAt != -1 ? path[(splitAt + 1)..] : path;
            if (!treeNodes.TryGetValue(parentPath, out var parent))
                throw new OrphanTreeNodeException(node.LockerId, node.Id, _pathHashConverter.GetHashedPath(parentPath)); // Empty path should always exist as we're always adding root

            parent.Children.Add(itemName, node);
            node.Parent = parent;
        }

        return result;
    }

    private string GetPath(LockerFile file, string lockerName)
    {
        // A file with an empty relative path resolves to the locker name itself, while a directory
        // always gets the locker name plus a slash. Any other item type throws.
        var path = file.Type switch
        {
            LockerItemType.File      => file.Path == "" ? lockerName : lockerName + '/' + file.Path,
            LockerItemType.Directory => lockerName + '/' + file.Path,
            _ => throw new ArgumentOutOfRangeException(nameof(file))
        };

        // The sanitized path is returned either way; the flag only decides whether the old and new
        // hashed paths are logged.
        var wasSanitized = PathSanitizer.TrySanitizeFullPath(path, file.Type == LockerItemType.Directory, out var sanitizedPath);
        if (wasSanitized)
        {
            _logger.LogInformation("Path was sanitized: `{oldPath}` to `{newPath}`.", _pathHashConverter.GetHashedPath(path), _pathHashConverter.GetHashedPath(sanitizedPath));
        }

        return sanitizedPath;
    }
}
