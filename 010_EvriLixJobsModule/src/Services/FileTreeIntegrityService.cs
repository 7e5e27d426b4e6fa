/*
 * Repairs and validates an in-memory file tree, keyed by node id, against a batch of jobs before
 * the tree is used. It adds directory nodes for missing ancestors of job paths, then throws typed
 * exceptions when node paths repeat or when an upload job's object id is referenced by more than
 * one file node. Paths in these exceptions are passed through the path hash converter. A separate
 * public check reports the first node whose parent path is absent.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Services
{
    internal class FileTreeIntegrityService : IFileTreeIntegrityService
    {
        private readonly IPathHashConverter _pathHashConverter;
        private readonly ILogger<FileTreeIntegrityService> _logger;
        private readonly ISyncRootPathProvider _syncRootPathProvider;

        public FileTreeIntegrityService(IPathHashConverter pathHashConverter, ILogger<FileTreeIntegrityService> logger, ISyncRootPathProvider syncRootPathProvider)
        {
            _syncRootPathProvider = syncRootPathProvider;
            _pathHashConverter = pathHashConverter;
            _logger = logger;
        }

        /// <summary>
        /// The duplicate-reference check runs before any parent directories are added. The cast to
        /// Job[] relies on array covariance, so the same array reaches the general overload.
        /// </summary>
        public void EnsureTreeIntegrity(Dictionary<Guid, FileTreeNode> tree, UploadJob[] jobs)
        {
            EnsureNoDuplicateFileReferenceFromNewJobs(tree, jobs);

            EnsureTreeIntegrity(tree, (Job[])jobs);
        }

        /// <summary>
        /// Parents are created first so the path check also sees them. A directory is added only
        /// for a path not yet present, so added nodes cannot cause duplicates themselves.
        /// </summary>
        public void EnsureTreeIntegrity(Dictionary<Guid, FileTreeNode> tree, Job[] jobs)
        {
            CreateParentForOrphanNodes(tree, jobs);
            EnsureNoDuplicateFilePaths(tree);
        }

        private void EnsureNoDuplicateFilePaths(Dictionary<Guid, FileTreeNode> tree)
        {
            var existingPaths = new HashSet<string>(tree.Values.Select(v => v.Path));

            // The set size equals the node count only when every path is distinct. For example,
            // three nodes over two distinct paths give 2 against 3 and fall through to the throw.
            if (existingPaths.Count == tree.Count)
            {
                return;
            }

            throw new DuplicatePathTreeNodeException(tree.Values.GroupBy(f => f.Path)
                .Where(f => f.Count() > 1)
                .Select(f => (_pathHashConverter.GetHashedPath(f.Key), f.ToArray())));
        }

        private static void EnsureNoDuplicateFileReferenceFromNewJobs(
            Dictionary<Guid, FileTreeNode> tree,
            UploadJob[] jobs)
        {
            var duplicateFiles = tree.Values
                .OfType<FileTreeFile>()
                .GroupBy(x => x.Url)
                .Where(x => x.Count() > 1)
                .ToDictionary(x => x.Key, x => x.ToArray());

            // Repeated Urls alone are tolerated. An exception is thrown only when a repeated Url
            // equals an upload job's UploadedObjectId.
            if (duplicateFiles.Count == 0)
            {
                return;
            }

            var result = new Dictionary<Guid, FileTreeFile[]>();

            foreach (var job in jobs)
            {
                if (job.UploadedObjectId != null && duplicateFiles.TryGetValue(job.UploadedObjectId.Value, out var fileNodes))
                {
                    // Keying by the object id reports each repeated group once, even when several
                    // jobs share that id.
                    result[job.UploadedObjectId.Value] = fileNodes;
                }
            }

            if (result.Count > 0)
            {
                throw new DuplicateFileReferenceException(result.Values);
            }
        }

        /// <summary>
        /// Stops at the first orphan found. Paths that TryGetParentPath treats as having no parent
        /// are never reported.
        /// </summary>
        public void EnsureNoOrphanNodes(Dictionary<Guid, FileTreeNode> tree)
        {
            var existingPaths = new HashSet<string>(tree.Values.Select(f => f.Path));

            foreach (var path in existingPaths)
            {
                if (TryGetParentPath(path, out var parent) &&
                    !existingPaths.Contains(parent))
                {
                    // No parent for child node found
                    var node = tree.Values.First(t => t.Path == path);

                    throw new OrphanTreeNodeException(node.LockerId, node.Id, _pathHashConverter.GetHashedPath(path));
                }
            }
        }

        private void CreateParentForOrphanNodes(Dictionary<Guid, FileTreeNode> tree, Job[] jobs)
        {
            var existingPaths = new HashSet<string>(tree.Values.Select(v => v.Path));
            // ToDictionary throws if two jobs map to the same tree path. Created parents are added
            // to this map so their own missing parents inherit the same locker id.
            var lockerIdByJobPath = jobs.ToDictionary(j => _syncRootPathProvider.ToTreePath(j.Path), j => j.LockerId);
            // Only job paths seed the walk. For a job whose parent and grandparent are both
            // missing, the first pop creates the parent and pushes it, and the next pop creates
            // the grandparent. The walk stops once a parent exists or no parent remains.
            var stack = new Stack<string>(lockerIdByJobPath.Keys);

            while (stack.TryPop(out var jobPath))
            {
                if (TryGetParentPath(jobPath, out var parent))
                {
                    if (!existingPaths.Contains(parent))
                    {
                        // No parent for child node found
                        _logger.LogDebug("Found an orphan node - `{JobPath}`. Creating a directory in the file tree - `{SubPath}`", jobPath, parent);

                        // Create parents for child nodes
                        var dirNode = new FileTreeDirectory
                        {
                            IsDeleted = false,
                            Id = Guid.NewGuid(),
                            LockerId = lockerIdByJobPath[jobPath],
                            ModTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                            Path = parent,
                        };

                        tree.Add(dirNode.Id, dirNode);
                        lockerIdByJobPath[parent] = dirNode.LockerId;

                        // Process parent (its parent also can be missing)
                        stack.Push(parent);

                        // Marking the parent as present keeps another job under the same directory
                        // from creating a second node for it.
                        existingPaths.Add(parent);
                    }
                }
            }
        }

        private static bool TryGetParentPath(string pathToCheck, [NotNullWhen(true)] out string? parentPath)
        {
            // Returns false when there is no parent path, or when the parent contains no '/',
            // which the code treats as a root.
            parentPath = PathHelper.GetParentPath(pathToCheck);

            if (string.IsNullOrEmpty(parentPath))
            {
                parentPath = null;
                return false;
            }

            if (!parentPath.Contains('/'))
            {
                // This is a root node, we can skip it
                parentPath = null;
                return false;
            }

            return true;
        }
    }
}
