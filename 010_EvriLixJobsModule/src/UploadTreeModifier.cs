/*
 * Merges completed upload jobs into the in-memory file tree keyed by node id. Each job is turned
 * into a file or directory node and placed by one of three rules: overwrite the entry with the
 * same id, replace a node at the same path, or add it as new. The first two rules require the
 * existing node's LockerId to match. Invalid or throwing jobs get a Failure and are skipped, and
 * the integrity service checks the tree once all jobs are applied.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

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
		_logger = logger;
		_syncRootPathProvider = syncRootPathProvider;
		_exceptionHandler = exceptionHandler;
		_fileTreeIntegrityService = fileTreeIntegrityService;
	}
	public void ApplyUploadToTree(Dictionary<Guid, FileTreeNode> tree, UploadJob[] uploadJobs)
	{
		// Lets the path rule skip the tree scan when no node has that path. Only the add branch
		// grows it, since a replaced path is already in the set.
		var pathsCache = new HashSet<string>(tree.Values.Select(x => x.Path));
		foreach (var job in uploadJobs)
		{
			try
			{
				var node = GetNodeForUploadJob(job);
				if (node == null)
				{
					job.Failure = new FileTreeUpdateException("The upload job is in invalid state");
					continue;
				}

				// If the id matches but the LockerId does not, this returns false. If the path
				// rule then also fails, the Add below throws for the existing id, and the catch
				// records that as the job's failure.
				if (CanReplaceById(node, tree))
				{
					tree[job.FileId] = node;
				}
				else if (CanReplaceByPath(node, tree, pathsCache, out var nodeToReplace))
				{
					_logger.LogDebug(
						"Found a new node with the same path `{Path}`. Removing the old node and creating a new one.",
						node.Path);
					tree.Remove(nodeToReplace.Id);
					// The new node is stored under the job's id, not the removed node's id.
					tree.Add(job.FileId, node);
				}
				else
				{
					tree.Add(job.FileId, node);
					pathsCache.Add(node.Path);
				}
			}
			catch (Exception ex)
			{
				_exceptionHandler.HandleAsError(ex, "Failed to update the file tree for the upload job.");
				job.Failure = ex;
			}
		}

		_fileTreeIntegrityService.EnsureTreeIntegrity(tree, uploadJobs);
	}

	private bool CanReplaceById(FileTreeNode newNode, Dictionary<Guid, FileTreeNode> tree)
	{
		if (!tree.TryGetValue(newNode.Id, out _))
		{
			return false;
		}

		// If LockerId does not match then we won't be able to properly resolve a conflict.
		if (tree[newNode.Id].LockerId != newNode.LockerId)
		{
			_exceptionHandler.HandleAsWarning(new LockerIdMismatchException());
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
		// A quick membership check that avoids the linear scan below.
		if (!pathsCache.Contains(newNode.Path))
		{
			return false;
		}

		var nodeForSamePath = tree.Values.FirstOrDefault(n => n.Path == newNode.Path);
		if (nodeForSamePath == null)
		{
			return false;
		}

		// When the path matches but the LockerId differs, a warning is raised and the caller adds
		// the node alongside the existing one rather than replacing it.
		if (nodeForSamePath.LockerId != newNode.LockerId)
		{
			_exceptionHandler.HandleAsWarning(new LockerIdMismatchException());
			return false;
		}

		nodeToReplace = nodeForSamePath;
		return true;
	}

	private FileTreeNode? GetNodeForUploadJob(UploadJob job)
	{
		if (job.IsFile)
		{
			// A file node needs the uploaded object id, a checksum, and the key, nonce and tag set
			// during encryption. If any of these is missing, the job is marked invalid.
			if (!job.UploadedObjectId.HasValue
				|| job.Tag == null
				|| job.Secret == null
				|| job.Nonce == null
				|| job.Checksum == null)
			{
				_logger.LogDebug(
					"The job with `{FileId}` is in invalid state, as some of the mandatory fields are null.",
					job.FileId);
				return null;
			}

			return new FileTreeFile
			{
				Id = job.FileId,
				IsDeleted = false,
				IV = job.Nonce,
				Key = job.Secret,
				Path = _syncRootPathProvider.ToTreePath(job.Path),
				Size = job.Size,
				Checksum = job.Checksum,
				ModTime = job.ModTime,
				Tag = job.Tag,
				LockerId = job.LockerId,
				Url = job.UploadedObjectId.Value,
				ThumbnailMetadata = job.ThumbnailUploadData.IsThumbnailUploaded
					? Mapper.ToThumbnailMetadata(job.ThumbnailUploadData)
					: null
			};
		}

		// Directories carry no key material, so nothing is checked before building one.
		return new FileTreeDirectory
		{
			IsDeleted = false,
			Id = job.FileId,
			LockerId = job.LockerId,
			ModTime = job.ModTime,
			Path = _syncRootPathProvider.ToTreePath(job.Path)
		};
	}
}
