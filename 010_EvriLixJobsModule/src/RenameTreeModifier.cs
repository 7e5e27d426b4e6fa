/*
 * Applies a batch of rename jobs to an in-memory file tree keyed by node id. It rewrites the
 * renamed node's path and, through a stack walk, the paths of all its descendants. A set of
 * current paths is used to check each rewritten path for a clash, and any node already at a target
 * path is dropped from the tree. Jobs that fail validation or throw get a Failure and are skipped.
 * The integrity service runs once over the whole tree after all jobs.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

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
		_logger = logger;
		_syncRootPathProvider = syncRootPathProvider;
		_exceptionHandler = exceptionHandler;
		_fileTreeIntegrityService = fileTreeIntegrityService;
		_pathHashConverter = pathHashConverter;
	}
	public void ApplyRenameToTree(Dictionary<Guid, FileTreeNode> tree, RenameJob[] renameJobs)
	{
		// Mirrors the paths in the tree and is updated on every rewrite, so clash checks don't
		// need to scan all nodes.
		var pathsCache = new HashSet<string>(tree.Values.Select(v => v.Path));
		var nodesToProcess = new Stack<FileTreeNode>();
		foreach (var renameJob in renameJobs)
		{
			try
			{
				if (!tree.TryGetValue(renameJob.FileId, out var nodeFromTree))
				{
					_logger.LogWarning(
						"File was not found by id `{FileId}` when trying to rename it. Skipping.",
						renameJob.FileId);
					renameJob.Failure = new TreeNodeRenameException();
					continue;
				}
				var itemPathInTree = _syncRootPathProvider.ToTreePath(renameJob.OldPath);
				// The job's old path must match the tree's record, ignoring case. If it doesn't,
				// the tree is out of step with the local item and the job fails without changes.
				if (!itemPathInTree.Equals(nodeFromTree.Path, StringComparison.OrdinalIgnoreCase))
				{
					_logger.LogWarning(
						"File node `{FileId}` was found, however its path doesn't match the local one. Expected path: `{ExpectedPath}`, Actual path: `{ActualPath}`. Skipping.",
						renameJob.FileId,
						_pathHashConverter.GetHashedPath(nodeFromTree.Path),
						_pathHashConverter.GetHashedPath(renameJob.OldPath));
					renameJob.Failure = new TreeNodeRenameException();
					continue;
				}
				nodesToProcess.Push(nodeFromTree);
				var oldNodePath = nodeFromTree.Path;
				var newNodePath = _syncRootPathProvider.ToTreePath(renameJob.Path);
				// Folder or file is judged only by whether the node has children, so an empty
				// folder is logged as a file.
				if (nodeFromTree.Children.Count > 0)
				{
					_logger.LogInformation(
						"Renaming a folder `{OldPath}` ===> `{NewPath}`.",
						_pathHashConverter.GetHashedPath(oldNodePath),
						_pathHashConverter.GetHashedPath(newNodePath));
				}
				else
				{
					_logger.LogInformation(
						"Renaming a file `{OldPath}` ===> `{NewPath}`. ",
						_pathHashConverter.GetHashedPath(oldNodePath),
						_pathHashConverter.GetHashedPath(newNodePath));
				}

				while (nodesToProcess.Count > 0)
				{
					var node = nodesToProcess.Pop();
					// For example, renaming `/a` to `/b` turns a descendant at `/a/x/y` into
					// `/b/x/y`.
					var newPathForNode = node.Path.ReplaceFirst(oldNodePath, newNodePath);
					// The record copy keeps the id and every other property and replaces the old
					// entry under the same key.
					var newNode = node with { Path = newPathForNode };

					if (pathsCache.Contains(newPathForNode))
					{
						_logger.LogInformation(
							"Found a duplicate path `{Path}`, it will be replaced. ",
							_pathHashConverter.GetHashedPath(newPathForNode));
						// The clashing node is found by a full scan and removed by its id. Its
						// path stays in the cache because the renamed node now owns it.
						var nodeWithTargetPath = tree.Values.First(x => x.Path == newPathForNode);
						tree.Remove(nodeWithTargetPath.Id);
					}

					tree[node.Id] = newNode;
					pathsCache.Remove(node.Path);
					pathsCache.Add(newPathForNode);

					// Children are listed by the old node, but their current records are taken from
					// the tree, since earlier renames may have updated their paths.
					foreach (var child in node.Children)
					{
						nodesToProcess.Push(tree.TryGetValue(child.Value.Id, out var currentChild) ? currentChild : child.Value);
					}
				}
			}
			catch (Exception ex)
			{
				// An exception ends only this job; the loop goes on to the next rename.
				var fileTreeRenameException = new TreeNodeRenameException(ex);
				renameJob.Failure = new TreeNodeRenameException(ex);

				_exceptionHandler.HandleAsError(
					fileTreeRenameException,
					"Failed to update the file tree for the rename job.");
			}
		}

		// Runs once after every job has been tried, whether or not any failed.
		_fileTreeIntegrityService.EnsureTreeIntegrity(tree, renameJobs);
	}
}
