namespace EvriLix.JobsModule.Services.TreeModifiers;

using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

/// <summary>
/// Applies finished rename jobs to the in-memory file tree, moving each renamed node and all its
/// descendants to the new path, and recording a failure on jobs that cannot be applied.
/// </summary>
internal class RenameTreeModifier : IRenameTreeModifier
{
    private readonly ILogger<RenameTreeModifier> _logger;
    private readonly IExceptionHandler<RenameTreeModifier> _exceptionHandler;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileTreeIntegrityService _fileTreeIntegrityService;
    private readonly IPathHashConverter _pathHashConverter;

    public RenameTreeModifier(
        ILogger<RenameTreeModifier> logger,
        ISyncRootPathProvider syncRootPathProvider,
        IExceptionHandler<RenameTreeModifier> exceptionHandler,
        IFileTreeIntegrityService fileTreeIntegrityService,
        IPathHashConverter pathHashConverter)
    {
        this._logger = logger;
        this._syncRootPathProvider = syncRootPathProvider;
        this._exceptionHandler = exceptionHandler;
        this._fileTreeIntegrityService = fileTreeIntegrityService;
        this._pathHashConverter = pathHashConverter;
    }

    public void ApplyRenameToTree(
        Dictionary<Guid, FileTreeNode> tree,
        RenameJob[] renameJobs)
    {
        // Set of every current path, kept in step with the tree so duplicate checks avoid scanning
        // all nodes for each moved node.
        HashSet<string> pathsCache = new(tree.Values.Select(v => v.Path));
        Stack<FileTreeNode> processingQueue = [];

        // We must update all the encountered successful file nodes, because a file will be located in a new path if its directory was renamed/moved.
        // That is why after pushing the renamed node to the processing queue, we must push to the queue its child nodes.

        foreach (RenameJob job in renameJobs)
        {
            try
            {
                // A job whose file id is not in the tree fails on its own; the remaining jobs
                // still run.
                if (!tree.TryGetValue(job.FileId, out FileTreeNode? fileNodeFromTree))
                {
                    this._logger.LogWarning(
                        "File was not found by id `{FileId}` when trying to rename it. Skipping.",
                        job.FileId);
                    job.Failure = new TreeNodeRenameException();
                    continue;
                }

                string localPath = this._syncRootPathProvider.ToTreePath(job.OldPath);
                // The tree path must match the job's old path, ignoring case, before renaming;
                // otherwise the job would move a node that has already moved elsewhere.
                if (!localPath.Equals(fileNodeFromTree.Path, StringComparison.OrdinalIgnoreCase))
                {
                    this._logger.LogWarning(
                        "File node `{FileId}` was found, however its path doesn't match the local one. Expected path: `{ExpectedPath}`, Actual path: `{ActualPath}`. Skipping.",
                        job.FileId,
                        this._pathHashConverter.GetHashedPath(fileNodeFromTree.Path),
                        this._pathHashConverter.GetHashedPath(job.OldPath));
                    job.Failure = new TreeNodeRenameException();
                    continue;
                }

                // The renamed node is pushed first so its descendants are pushed as it is popped.
                processingQueue.Push(fileNodeFromTree);

                string nodePath = fileNodeFromTree.Path;
                string newNodePath = this._syncRootPathProvider.ToTreePath(job.Path);

                if (fileNodeFromTree.Children.Count > 0)
                {
                    this._logger.LogInformation(
                        "Renaming a folder `{OldPath}` ===> `{NewPath}`.",
                        this._pathHashConverter.GetHashedPath(nodePath),
                        this._pathHashConverter.GetHashedPath(newNodePath));
                }
                else
                {
                    this._logger.LogInformation(
                        "Renaming a file `{OldPath}` ===> `{NewPath}`. ",
                        this._pathHashConverter.GetHashedPath(nodePath),
                        this._pathHashConverter.GetHashedPath(newNodePath));
                }

                while (processingQueue.Count > 0)
                {
                    FileTreeNode top = processingQueue.Pop();

                    // Only the first occurrence of the old prefix is replaced, so for "A/B"
                    // renamed to "A/C", a child "A/B/x" becomes "A/C/x".
                    string newPathForNode = top.Path.ReplaceFirst(nodePath, newNodePath);
                    FileTreeNode newNode = top with { Path = newPathForNode };

                    // Because of remote tree inconsistencies, after renaming there might be a duplicated path.
                    // We cannot have duplicated files, and there are no double renames in CSL too, so we must delete the old path item.
                    if (pathsCache.Contains(newPathForNode))
                    {
                        this._logger.LogInformation(
                            "Found a duplicate path `{Path}`, it will be replaced. ",
                            this._pathHashConverter.GetHashedPath(newPathForNode));
                        // Found by exact, case-sensitive path, unlike the case-insensitive
                        // old-path check above.
                        FileTreeNode oldDuplicateNode = tree.Values.First(x => x.Path == newPathForNode);

                        tree.Remove(oldDuplicateNode.Id);
                    }

                    // The node keeps its id and only its path changes, so the entry is overwritten
                    // rather than re-added.
                    tree[top.Id] = newNode;
                    // Removing the old path before adding the new one keeps the cache equal to the
                    // tree's paths.
                    pathsCache.Remove(top.Path);
                    pathsCache.Add(newPathForNode);

                    // Children are listed by the node as it was before the rename, but their current
                    // records are taken from the tree, since earlier renames may have updated their
                    // paths; each gets its own new path when popped.
                    foreach (KeyValuePair<string, FileTreeNode> para in top.Children)
                    {
                        processingQueue.Push(tree.TryGetValue(para.Value.Id, out FileTreeNode? currentChild) ? currentChild : para.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                TreeNodeRenameException updateException = new (ex);
                // The job gets its own exception instance, separate from the one passed to the
                // handler.
                job.Failure = new TreeNodeRenameException(ex);
                this._exceptionHandler.HandleAsError(updateException, "Failed to update the file tree for the rename job.");
            }
        }

        // Runs once after all jobs, including failed ones, so the tree is checked as a whole.
        this._fileTreeIntegrityService.EnsureTreeIntegrity(tree, renameJobs);
    }
}
