/*
 * Applies finished upload jobs to an in-memory file tree keyed by node id. For each job a node is
 * built from the job's fields. That node replaces the entry with the same id, or replaces an entry
 * at the same tree path, or is added as new. A locker id mismatch blocks either replacement. Jobs
 * that cannot be applied get a Failure while the rest continue, and the integrity service checks
 * the whole tree against all jobs at the end.
 */
namespace EvriLix.JobsModule.Services.TreeModifiers;

using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Helpers;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

internal class UploadTreeModifier : IUploadTreeModifier
{
	private readonly ILogger<UploadTreeModifier> _logger;
	private readonly ISyncRootPathProvider _syncRootPathProvider;
	private readonly IExceptionHandler<UploadTreeModifier> _exceptionHandler;
	private readonly IFileTreeIntegrityService _fileTreeIntegrityService;

	public UploadTreeModifier(
		ILogger<UploadTreeModifier> logger,
		ISyncRootPathProvider syncRootPathProvider,
		IExceptionHandler<UploadTreeModifier> exceptionHandler,
		IFileTreeIntegrityService fileTreeIntegrityService)
	{
		this._logger = logger;
		this._syncRootPathProvider = syncRootPathProvider;
		this._exceptionHandler = exceptionHandler;
		this._fileTreeIntegrityService = fileTreeIntegrityService;
	}

	public void ApplyUploadToTree(
		Dictionary<Guid, FileTreeNode> tree,
		UploadJob[] uploadJobs)
	{
		// Quick path lookup used before the linear search in CanReplaceByPath. It gains an entry
		// only when a node is added under a new id, and nothing is removed from it here.
		HashSet<string> pathsCache = new(tree.Values.Select(x => x.Path));

		foreach (UploadJob job in uploadJobs)
		{
			try
			{
				FileTreeNode? node = this.GetNodeForUploadJob(job);

				if (node == null)
				{
					job.Failure = new FileTreeUpdateException("The upload job is in invalid state");
					continue;
				}

				// Same id and same locker: overwrite in place. For example, if id A sits at /x in
				// locker L and the job for A is at /y in locker L, then tree[A] becomes the node
				// at /y.
				if (this.CanReplaceById(node, tree))
				{
					tree[job.FileId] = node;
					continue;
				}

				// A different id already at the same path in the same locker: the old entry is
				// removed and the job's id is added in its place.
				if (this.CanReplaceByPath(node, tree, pathsCache, out FileTreeNode? nodeByPath))
				{
					this._logger.LogDebug(
						"Found a new node with the same path `{Path}`. Removing the old node and creating a new one.",
						node.Path);
					tree.Remove(nodeByPath.Id);
					tree.Add(job.FileId, node);
					continue;
				}

				// Dictionary.Add throws ArgumentException if the id already exists, as when
				// CanReplaceById refused it for a locker mismatch. The catch then stores that
				// exception as the job's Failure.
				tree.Add(job.FileId, node);
				pathsCache.Add(node.Path);
			}
			catch (Exception ex)
			{
				this._exceptionHandler.HandleAsError(ex, "Failed to update the file tree for the upload job.");
				job.Failure = ex;
			}
		}

		// Runs after every job, including those that failed, and receives the full job array.
		this._fileTreeIntegrityService.EnsureTreeIntegrity(tree, uploadJobs);
	}

	/// <summary>
	/// True only when the tree already holds this id under the same locker id. An id held under a
	/// different locker raises a warning and gives false.
	/// </summary>
	private bool CanReplaceById(FileTreeNode newNode, Dictionary<Guid, FileTreeNode> tree)
	{
		if (!tree.TryGetValue(newNode.Id, out FileTreeNode? node))
		{
			return false;
		}

		if (node.LockerId != newNode.LockerId)
		{
			this._exceptionHandler.HandleAsWarning(new LockerIdMismatchException());
			return false;
		}

		return true;
	}

	private bool CanReplaceByPath(
		FileTreeNode newNode,
		Dictionary<Guid, FileTreeNode> tree,
		HashSet<string> pathsCache,
		[NotNullWhen(true)] out FileTreeNode? nodeToReplace)
	{
		nodeToReplace = null;

		if (!pathsCache.Contains(newNode.Path))
		{
			return false;
		}

		// The cache only shows the path was seen. The tree is searched to find the node, and false
		// is returned if no node holds that path any more.
		FileTreeNode? outdatedNode = tree.Values.FirstOrDefault(n =>
			n.Path == newNode.Path);

		if (outdatedNode == null)
		{
			return false;
		}

		if (outdatedNode.LockerId != newNode.LockerId)
		{
			this._exceptionHandler.HandleAsWarning(new LockerIdMismatchException());
			return false;
		}

		nodeToReplace = outdatedNode;
		return true;
	}

	/// <summary>
	/// Non-file jobs always get a directory node with no checks. File jobs get null unless the
	/// uploaded object id, tag, secret, nonce and checksum are all set. Thumbnail metadata is
	/// attached only when the thumbnail upload is marked finished.
	/// </summary>
	private FileTreeNode? GetNodeForUploadJob(UploadJob job)
	{
		if (!job.IsFile)
		{
			return new FileTreeDirectory
			{
				IsDeleted = false,
				Id = job.FileId,
				LockerId = job.LockerId,
				ModTime = job.ModTime,
				Path = this._syncRootPathProvider.ToTreePath(job.Path),
			};
		}

		if (!job.UploadedObjectId.HasValue
			|| job.Tag == null
			|| job.Secret == null
			|| job.Nonce == null
			|| job.Checksum == null)
		{
			this._logger.LogDebug("The job with `{FileId}` is in invalid state, as some of the mandatory fields are null.", job.FileId);
			return null;
		}

		return new FileTreeFile
		{
			Id = job.FileId,
			IsDeleted = false,
			IV = job.Nonce,
			Key = job.Secret,
			Path = this._syncRootPathProvider.ToTreePath(job.Path),
			Size = job.Size,
			Checksum = job.Checksum,
			ModTime = job.ModTime,
			Tag = job.Tag,
			LockerId = job.LockerId,
			Url = job.UploadedObjectId.Value,
			ThumbnailMetadata = job.ThumbnailUploadData.IsThumbnailUploaded
				? Mapper.ToThumbnailMetadata(job.ThumbnailUploadData)
				: null,
		};
	}
}
