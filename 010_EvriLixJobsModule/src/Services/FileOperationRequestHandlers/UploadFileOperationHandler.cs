/*
 * Turns one file-system request into upload jobs after checking the path on disk and in the file
 * tree. A cloud-tagged placeholder that is already in sync, or a path with no locker node, yields
 * no jobs. A file yields one job that keeps the id and former object URLs of any file node already
 * at its tree path. A directory yields its own job, then one job for each file under it, unless an
 * added or moved ancestor in the same batch already covers those files. Every exception is caught
 * and ends in an empty result.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Services.FileOperationRequestHandlers;

internal class UploadFileOperationHandler : IFileOperationRequestHandler
{
	private readonly IFileTreeManager _fileTreeManager;
	private readonly ISyncRootPathProvider _syncRootPathProvider;
	private readonly ILogger<UploadFileOperationHandler> _logger;
	private readonly IExceptionHandler<UploadFileOperationHandler> _exceptionHandler;
	private readonly IFileOperationWrapper _fileOperationWrapper;
	private readonly ICloudFilterApi _cloudFilterApi;
	private readonly IJobFactory _jobFactory;
	private readonly IFileTraverser _fileTraverser;

	public UploadFileOperationHandler(
		IFileTreeManager fileTreeManager,
		ISyncRootPathProvider syncRootPathProvider,
		ILogger<UploadFileOperationHandler> logger,
		IExceptionHandler<UploadFileOperationHandler> exceptionHandler,
		IFileOperationWrapper fileOperationWrapper,
		IJobFactory jobFactory,
		IFileTraverser fileTraverser,
		ICloudFilterApi cloudFilterApi)
	{
		_fileTreeManager = fileTreeManager;
		_syncRootPathProvider = syncRootPathProvider;
		_logger = logger;
		_exceptionHandler = exceptionHandler;
		_fileOperationWrapper = fileOperationWrapper;
		_jobFactory = jobFactory;
		_fileTraverser = fileTraverser;
		_cloudFilterApi = cloudFilterApi;
	}

	public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
	{
		try
		{
			using SafeHandle handle = _fileOperationWrapper.OpenReadHandle(request.FilePath, FileShare.ReadWrite);

			// Opening the handle first makes a missing path or a file in use throw into the
			// catches below. The handle stays open until the try block exits. Only tagged files
			// whose placeholder info reports in-sync are skipped; an untagged file or null info
			// falls through.
			if (_cloudFilterApi.HasCloudTag(request.FilePath))
			{
				BasicPlaceholderInfo<FileIdentity>? info = _cloudFilterApi.GetBasicPlaceholderInfo(handle);
				if (info?.InSyncState == FileInSyncState.InSyncState)
				{
					_logger.LogDebug("The file contents are in-sync.");
					return Task.FromResult(Array.Empty<Job>());
				}
			}

			string treePath = _syncRootPathProvider.ToTreePath(request.FilePath);
			if (!_fileTreeManager.TryGetLockerNode(treePath, out FileTreeDirectory? lockerNode))
			{
				_logger.LogWarning("Failed to create the upload job. Locker node was not found.");
				return Task.FromResult(Array.Empty<Job>());
			}

			// Files are checked before directories. A path that is neither yields no jobs.
			if (_fileOperationWrapper.FileExists(request.FilePath))
			{
				Job[] jobs = HandleUploadForAFile(request, lockerNode);
				return Task.FromResult(jobs);
			}

			if (_fileOperationWrapper.DirectoryExists(request.FilePath))
			{
				Job[] jobs = HandleUploadForADirectory(request, allRequests, lockerNode);
				return Task.FromResult(jobs);
			}

			return Task.FromResult(Array.Empty<Job>());
		}
		catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException)
		{
			_logger.LogDebug("Failed to create an upload job for the file. File `{Path}` was not found.", request.FilePath);
			return Task.FromResult(Array.Empty<Job>());
		}
		catch (Win32Exception exception) when (exception.IsSharingViolation())
		{
			_logger.LogError(exception, "Failed to create an upload job for the file, as the file is in use.");
			return Task.FromResult(Array.Empty<Job>());
		}
		catch (Exception exception)
		{
			_exceptionHandler.HandleAsError(exception, "Failed to create an upload job for the file.");
			return Task.FromResult(Array.Empty<Job>());
		}
	}

	private UploadJob[] HandleUploadForAFile(FileOperationRequest request, FileTreeDirectory lockerNode)
	{
		FileTreeFile? formerFileTreeNode = GetFormerFileTreeNode(request);

		// Keeps the id of a file node already at this tree path. With no such node, or a directory
		// node there, a new Guid is used. The flag passed is true here and false for the directory
		// job.
		UploadJob uploadJob = _jobFactory.CreateUploadJob(
			formerFileTreeNode?.Id ?? Guid.NewGuid(),
			lockerNode.LockerId,
			request.FilePath,
			true,
			request.IsFromReconciler
		);

		// The former content and thumbnail object URLs come from that node. Both are null when no
		// file node was found.
		uploadJob.FormerObjectId = formerFileTreeNode?.Url;
		uploadJob.ThumbnailUploadData.FormerObjectId = formerFileTreeNode?.ThumbnailMetadata?.Url;

		return [uploadJob];
	}

	private FileTreeFile? GetFormerFileTreeNode(FileOperationRequest request)
	{
		string treePath = _syncRootPathProvider.ToTreePath(request.FilePath);
		// The return value is ignored. On a miss currentNode is null, so the cast gives null, just
		// as it does for a directory node.
		_fileTreeManager.TryGetNodeWithPath(treePath, out FileTreeNode? currentNode);
		return currentNode as FileTreeFile;
	}

	private UploadJob[] HandleUploadForADirectory(
		FileOperationRequest request,
		FileOperationRequest[] allRequests,
		FileTreeDirectory lockerNode
	)
	{
		// True when another added or moved path in the same batch lies above this directory; that
		// request traverses the children, so they are not traversed again here.
		bool anyParentDirectoryAdded = allRequests.Where(r => r.OperationType is FileOperation.Added or FileOperation.Moved)
		                                    .Any(a => !a.FilePath.Equals(request.FilePath) && request.FilePath.IsSubdirectoryOf(a.FilePath));

		var uploadDirectoryJob = _jobFactory.CreateUploadJob(
			Guid.NewGuid(),
			lockerNode.LockerId,
			request.FilePath,
			false,
			request.IsFromReconciler
		);

		// With Added C:\Root\A in the batch and this request for C:\Root\A\B, only the directory
		// job is returned.
		if (anyParentDirectoryAdded)
			return [uploadDirectoryJob];

		// The directory job comes first, then the children in traversal order. ToArray runs the
		// lazy traversal here, inside CreateJobs' try, so traversal errors are caught there.
		var result = CreateUploadJobsForChildren(request.FilePath, lockerNode.LockerId, request.IsFromReconciler)
			.Prepend(uploadDirectoryJob).ToArray();

		return result;
	}

	private IEnumerable<UploadJob> CreateUploadJobsForChildren(
		string directoryPath,
		Guid lockerId,
		bool isFromReconciler)
	{
		// Traverses files only and follows symlinks. Each child gets a fresh Guid and the
		// directory's locker id, with no lookup of a former tree node as a single file gets.
		foreach (FileSystemItem item in _fileTraverser.TraverseItems(directoryPath, onlyFiles: true, followSymlinks: true))
		{
			UploadJob childrenJob = _jobFactory.CreateUploadJob(Guid.NewGuid(), lockerId, item.Path, !item.IsDirectory, isFromReconciler);
			yield return childrenJob;
		}
	}
}
