/*
 * Loads all lockers, turns each locker's files into tree nodes and repairs each tree in place. The
 * repairs give each tree a single root directory at index 0, unique paths and a parent directory
 * for every node, and then make node ids unique across all lockers. Each repair returns whether it
 * changed anything. Only when at least one did is an error reported and the whole tree written
 * back, while holding the TreeUpdateSynchronizer. Root repair runs first, so nodes added by later
 * repairs land after the root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.FileTreeModule;

internal class FileTreeRepairService : IFileTreeRepairService
{
    private readonly TreeUpdateSynchronizer _treeUpdateSynchronizer;
    private readonly ILockersRepository _lockersRepository;
    private readonly IItemUpdateService _itemUpdateService;
    private readonly ILogger<FileTreeRepairService> _logger;
    private readonly IExceptionHandler<FileTreeRepairService> _exceptionHandler;
    private readonly IPathHashConverter _pathHashConverter;

    public FileTreeRepairService(
        TreeUpdateSynchronizer treeUpdateSynchronizer,
        ILockersRepository lockersRepository,
        IItemUpdateService itemUpdateService,
        ILogger<FileTreeRepairService> logger,
        IExceptionHandler<FileTreeRepairService> exceptionHandler,
        IPathHashConverter pathHashConverter)
    {
        _treeUpdateSynchronizer = treeUpdateSynchronizer;
        _lockersRepository = lockersRepository;
        _itemUpdateService = itemUpdateService;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _pathHashConverter = pathHashConverter;
    }

    /// <summary>
    /// The repairs are joined with |= rather than ||, so each one runs even after an earlier one
    /// reported a change.
    /// </summary>
    public async Task RepairFileTree()
    {
        var repaired = false;

        var lockers = await _lockersRepository.GetLockers(false);
        LogDuplicateLockerIds(lockers);

        var lockerToTreeDictionary = new Dictionary<Locker, List<FileTreeNode>>();

        foreach (var locker in lockers)
        {
            var files = locker.Files.Select(file => Mapper.ToNode(file, locker.Id)).ToList();

            repaired |= RepairRootNodeIfNeeded(files, locker.Id);
            repaired |= RepairDuplicatePathsIfNeeded(files);
            repaired |= RepairOrphanNodesIfNeeded(files, locker.Id);

            lockerToTreeDictionary.Add(locker, files);
        }

        // Runs after every locker is processed because its id set spans all lockers: the first
        // node met with a given id keeps it, in dictionary order.
        repaired |= RepairDuplicateFileIdsIfNeeded(lockerToTreeDictionary);

        if (!repaired)
        {
            return;
        }

        var exception = ExceptionHelper.CreateWithEmptyStackTrace<FileTreeRepairNeededException>();
        _exceptionHandler.HandleAsError(exception, "Repairing user tree");

        await PersistRepairedTree(lockerToTreeDictionary);
    }

    /// <summary>
    /// Writes all lockers' trees in one update while holding the synchronizer. A
    /// TreeUpdateExceededSizeException ends the update without reaching the caller, and the finally
    /// block releases the synchronizer in every case.
    /// </summary>
    private async Task PersistRepairedTree(Dictionary<Locker, List<FileTreeNode>> lockerToTreeDictionary)
    {
        await _treeUpdateSynchronizer.WaitAsync();
        try
        {
            var dictionaryToUpdate = lockerToTreeDictionary.ToDictionary(kvp => kvp.Key, kvp => (IEnumerable<FileTreeNode>)kvp.Value);

            await _itemUpdateService.UpdateTreeItems(dictionaryToUpdate);
        }
        catch (TreeUpdateExceededSizeException)
        {
        }
        finally
        {
            _treeUpdateSynchronizer.Release();
        }
    }

    /// <summary>
    /// Only logs; lockers with a repeated id still get separate entries in the repair.
    /// </summary>
    private void LogDuplicateLockerIds(Locker[] lockers)
    {
        var ids = new HashSet<Guid>();
        foreach (var locker in lockers)
        {
            if (ids.Contains(locker.Id))
            {
                _logger.LogWarning("Locker with duplicate id detected: {LockerId}", locker.Id);
            }

            ids.Add(locker.Id);
        }
    }

    private bool RepairDuplicateFileIdsIfNeeded(Dictionary<Locker, List<FileTreeNode>> nodes)
    {
        var ids = new HashSet<Guid>();
        var repaired = false;

        foreach (var (_, files) in nodes)
        {
            for (var i = 0; i < files.Count; i++)
            {
                var node = files[i];

                // HashSet.Add returns false for an id already seen. The node is then replaced by a
                // copy with a fresh Guid, and the fresh id is recorded as well.
                if (!ids.Add(node.Id))
                {
                    var newId = Guid.NewGuid();
                    _logger.LogWarning(
                        "File tree repair needed - deconflicting duplicate node id. Old id `{OldId}`, new id `{NewId}`",
                        node.Id,
                        newId);

                    files[i] = node with { Id = newId };
                    ids.Add(newId);
                    repaired = true;
                }
            }
        }

        return repaired;
    }

    private bool RepairDuplicatePathsIfNeeded(List<FileTreeNode> files)
    {
        // Paths are compared ignoring case under the current culture, so "a/Report.txt" and
        // "a/report.TXT" count as the same path.
        var paths = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        var repaired = false;

        for (var i = 0; i < files.Count; i++)
        {
            var node = files[i];
            // The set holds sanitized forms. A node whose path is seen for the first time keeps
            // its stored path unchanged; only later duplicates are rewritten.
            var wasSanitized = PathSanitizer.TrySanitizeFullPath(node.Path, node is FileTreeFile, out var sanitized);

            if (!paths.Add(sanitized))
            {
                // Example: with "a/report.txt" already in the set, a second one becomes "a/report
                // (2).txt", or "a/report (3).txt" if that name is taken too. The new path goes
                // into the set, so a further duplicate gets the next number.
                var newNode = node with { Path = GetDeconflictingName(sanitized, paths) };
                _logger.LogWarning(
                    "File tree repair needed - deconflicting duplicate node. Old name `{name}`, new name `{newName}`. Was sanitized: {Sanitized}",
                    _pathHashConverter.GetHashedPath(node.Path),
                    _pathHashConverter.GetHashedPath(newNode.Path),
                    wasSanitized);
                files[i] = newNode;
                paths.Add(newNode.Path);
                repaired = true;
            }
        }

        return repaired;
    }

    private bool RepairRootNodeIfNeeded(List<FileTreeNode> files, Guid lockerId)
    {
        // The root is the directory whose path is empty.
        var roots = files.OfType<FileTreeDirectory>().Where(f => f.Path == "").ToArray();

        // A single root is kept and only moved to index 0 if it sits elsewhere.
        if (roots.Length == 1)
        {
            if (files.IndexOf(roots[0]) != 0)
            {
                _logger.LogWarning("File tree repair needed - moving root to first position in items list.");

                files.Remove(roots[0]);
                files.Insert(0, roots[0]);

                return true;
            }

            return false;
        }

        // Several roots are all removed and replaced by one new root, the same as when none
        // exists. The new root takes the locker id as its own id and ModTime 1.
        if (roots.Length > 1)
        {
            _logger.LogWarning("File tree repair needed - multiple roots ({Count}).", roots.Length);

            foreach (var root in roots)
            {
                files.Remove(root);
            }
        }

        _logger.LogWarning("File tree repair needed - inserting root node.");

        var fileDir = new FileTreeDirectory
        {
            Id = lockerId,
            LockerId = lockerId,
            ModTime = 1,
            Path = ""
        };

        files.Insert(0, fileDir);

        return true;
    }

    /// <summary>
    /// Walks every path with a stack. Each created parent is pushed as well, so a whole missing
    /// chain gets filled. Example: with only the root and "a/b/c.txt" present, the walk creates
    /// "a/b" and then "a". New nodes are appended, so the root stays first.
    /// </summary>
    private bool RepairOrphanNodesIfNeeded(List<FileTreeNode> nodes, Guid lockerId)
    {
        var repaired = false;
        var paths = nodes.Select(n => n.Path).ToArray();

        var allPaths = new HashSet<string>(paths);
        var toAdd = new Stack<string>(paths);
        while (toAdd.TryPop(out var itemToCheck))
        {
            if (!TryGetParentPath(itemToCheck, out var parentPath))
            {
                continue;
            }

            if (allPaths.Contains(parentPath))
            {
                continue;
            }

            _logger.LogWarning(
                "File tree repair needed - found an orphan node. Orphan node path: `{FileId}`, created node path: {NewNodePath}",
                _pathHashConverter.GetHashedPath(itemToCheck),
                _pathHashConverter.GetHashedPath(parentPath));

            var node = new FileTreeDirectory
            {
                IsDeleted = false,
                Id = Guid.NewGuid(),
                LockerId = lockerId,
                ModTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                Path = parentPath
            };

            allPaths.Add(parentPath);
            toAdd.Push(parentPath);
            repaired = true;
            nodes.Add(node);
        }

        return repaired;
    }

    private static string GetDeconflictingName(string path, HashSet<string> paths)
    {
        // Numbering starts at 2, so the first renamed copy reads "name (2)".
        var i = 2;
        var ext = Path.GetExtension(path);
        var pathNoExt = path.Split(ext ?? "", StringSplitOptions.None)[0];

        while (paths.Contains($"{pathNoExt} ({i}){ext}"))
        {
            i++;
        }

        return $"{pathNoExt} ({i}){ext}";
    }

    /// <summary>
    /// Returns false when a path has no parent or only the empty root path, so top-level nodes are
    /// never treated as orphans.
    /// </summary>
    private static bool TryGetParentPath(string pathToCheck, [NotNullWhen(true)] out string? parentPath)
    {
        parentPath = PathHelper.GetParentPath(pathToCheck);

        if (string.IsNullOrEmpty(parentPath))
        {
            parentPath = null;
            return false;
        }

        return true;
    }
}
