/*
 * Checks and repairs an in-memory file tree, a dictionary of nodes keyed by node Id, before jobs
 * are applied to it. For upload jobs it first rejects any job whose uploaded object is referenced
 * by more than one file node. Then, for any job array, it inserts directory nodes for missing
 * ancestors of each job's tree path, and finally throws if two nodes share a path. The tree is
 * changed in place, and paths are hashed through the converter only when they go into exceptions.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using FileTreeDictionary = System.Collections.Generic.Dictionary<System.Guid, EvriLix.Shared.Data.FileTreeNode>;

namespace EvriLix.JobsModule;

internal class FileTreeIntegrityService : IFileTreeIntegrityService
{
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<FileTreeIntegrityService> _logger;
    private readonly ISyncRootPathProvider _syncRootPathProvider;

    public FileTreeIntegrityService(
        IPathHashConverter pathHashConverter,
        ILogger<FileTreeIntegrityService> logger,
        ISyncRootPathProvider syncRootPathProvider)
    {
        _syncRootPathProvider = syncRootPathProvider;
        _pathHashConverter = pathHashConverter;
        _logger = logger;
    }

    public void EnsureTreeIntegrity(FileTreeDictionary tree, UploadJob[] jobs)
    {
        EnsureNoDuplicateFileReferenceFromNewJobs(tree, jobs);
        // The cast makes overload resolution pick the Job[] overload instead of recursing into
        // this one; an UploadJob array converts to Job[] through array covariance.
        EnsureTreeIntegrity(tree, (Job[])jobs);
    }

    public void EnsureTreeIntegrity(FileTreeDictionary tree, Job[] jobs)
    {
        // Repair runs before the duplicate check so that directories inserted here are included in
        // it.
        CreateParentForOrphanNodes(tree, jobs);
        EnsureNoDuplicateFilePaths(tree);
    }

    private void EnsureNoDuplicateFilePaths(FileTreeDictionary tree)
    {
        var hashes = new HashSet<string>(tree.Values.Select(v => v.Path));
        // Paths are distinct exactly when the set is as large as the tree; three nodes with two
        // distinct paths give 2 != 3 and fall through to grouping.
        if (hashes.Count == tree.Count)
        {
            return;
        }

        var duplicates = tree.Values
            .GroupBy(f => f.Path)
            .Where(f => f.Count() > 1)
            .Select(f => (_pathHashConverter.GetHashedPath(f.Key), f.ToArray()));
        throw new DuplicatePathTreeNodeException(duplicates);
    }

    private static void EnsureNoDuplicateFileReferenceFromNewJobs(FileTreeDictionary tree, UploadJob[] jobs)
    {
        // Url values shared by two or more file nodes, each mapped to those nodes; directory nodes
        // are dropped by OfType.
        var files = tree.Values
            .OfType<FileTreeFile>()
            .GroupBy(x => x.Url)
            .Where(x => x.Count() > 1)
            .ToDictionary(x => x.Key, x => x.ToArray());

        // With no shared Url, no job can hit a duplicate, so the jobs are not scanned.
        if (files.Count == 0)
        {
            return;
        }

        var duplicatedNodesFileTreeFiles = new Dictionary<Guid, FileTreeFile[]>();

        foreach (var job in jobs)
        {
            if (!job.UploadedObjectId.HasValue)
            {
                continue;
            }

            // Only duplicates that some job's uploaded object points at are reported; shared Urls
            // that no job touches are ignored, and several jobs with the same id collapse into one
            // entry.
            if (files.TryGetValue(job.UploadedObjectId.Value, out var foundNodes))
            {
                duplicatedNodesFileTreeFiles[job.UploadedObjectId.Value] = foundNodes;
            }
        }

        if (duplicatedNodesFileTreeFiles.Count > 0)
        {
            throw new DuplicateFileReferenceException(duplicatedNodesFileTreeFiles.Values);
        }
    }

    public void EnsureNoOrphanNodes(FileTreeDictionary tree)
    {
        // Membership is checked against the distinct path set, so any node at the parent path,
        // file or directory, satisfies the child.
        var hashes = new HashSet<string>(tree.Values.Select(f => f.Path));
        foreach (var path in hashes)
        {
            // A path whose parent is empty or has no '/' counts as top level and needs no parent.
            if (!TryGetParentPath(path, out var parentPath))
            {
                continue;
            }

            if (hashes.Contains(parentPath))
            {
                continue;
            }

            // The first node with the orphaned path supplies the locker and node Id for the
            // exception; only the first orphan found is reported.
            var parent = tree.Values.First(t => t.Path == path);
            throw new OrphanTreeNodeException(parent.LockerId, parent.Id, _pathHashConverter.GetHashedPath(path));
        }
    }

    private void CreateParentForOrphanNodes(FileTreeDictionary tree, Job[] jobs)
    {
        // Holds every node path, not only directories, and grows as directories are added, so
        // siblings sharing a missing parent create it once.
        var treeFolders = new HashSet<string>(tree.Values.Select(v => v.Path));
        // Maps each job's tree path to its locker; ToDictionary throws if two jobs share a tree
        // path.
        var parentPathToLockerLookup = jobs.ToDictionary(j => _syncRootPathProvider.ToTreePath(j.Path), j => j.LockerId);
        // Processed last-in-first-out; each created parent is pushed back, so a chain of missing
        // ancestors is filled one level per iteration until an existing parent or a top-level path
        // is reached.
        var queue = new Stack<string>(parentPathToLockerLookup.Keys);

        while (queue.TryPop(out var path))
        {
            if (!TryGetParentPath(path, out var parentPath))
            {
                continue;
            }

            if (treeFolders.Contains(parentPath))
            {
                continue;
            }

            _logger.LogDebug(
                "Found an orphan node - `{JobPath}`. Creating a directory in the file tree - `{SubPath}`",
                path,
                parentPath);

            var folderNode = new FileTreeDirectory
            {
                IsDeleted = false,
                Id = Guid.NewGuid(),
                LockerId = parentPathToLockerLookup[path],
                ModTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                Path = parentPath
            };

            tree.Add(folderNode.Id, folderNode);
            // The new directory inherits the child's locker, and recording it lets the directory's
            // own missing parent, created in a later iteration, inherit the same locker.
            parentPathToLockerLookup[parentPath] = folderNode.LockerId;
            queue.Push(parentPath);
            treeFolders.Add(parentPath);
        }
    }

    private static bool TryGetParentPath(
        string pathToCheck,
        [NotNullWhen(true)] out string? parentPath)
    {
        parentPath = PathHelper.GetParentPath(pathToCheck);
        if (string.IsNullOrEmpty(parentPath))
        {
            parentPath = null;
            return false;
        }

        // AltDirectorySeparatorChar is '/' on both Windows and Unix, so a parent without '/' is
        // rejected and the path counts as having no parent.
        if (!parentPath.Contains(Path.AltDirectorySeparatorChar))
        {
            parentPath = null;
            return false;
        }

        return true;
    }
}
