using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services.FileOperationRequestHandlers;

// Note: Deleting a EvriLix locker leads to sending delete requests for each file.
// For each file, the delete request is sent after the modification of the .safenotes file.
// If the locker removal is processed when the parent file is already deleted,
// the lowest locker ancestor (of the deleted file) is created.
// This handler is resposible for preventing the locker recreation.
// It also resolves undesired file deletion (for example when a folder is moved or deleted).
internal class DeleteFileOperationHandler : IFileOperationRequestHandler
{
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ILogger<DeleteFileOperationHandler> _logger;
    private readonly IExceptionHandler<DeleteFileOperationHandler> _exceptionHandler;
    private readonly IJobFactory _jobFactory;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public DeleteFileOperationHandler(
        ISyncRootPathProvider syncRootPathProvider,
        IFileTreeManager fileTreeManager,
        ILogger<DeleteFileOperationHandler> logger,
        IExceptionHandler<DeleteFileOperationHandler> exceptionHandler,
        IJobFactory jobFactory,
        IFileOperationWrapper fileOperationWrapper)
    {
        _syncRootPathProvider = syncRootPathProvider;
        _fileTreeManager = fileTreeManager;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _jobFactory = jobFactory;
        _fileOperationWrapper = fileOperationWrapper;
    }

    /// <summary>
    /// Never throws; a request whose node is missing, still present on disk, part of a merge or
    /// failing returns an empty array, so the caller always gets jobs or nothing.
    /// </summary>
    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        try
        {
            var requestPath = _syncRootPathProvider.ToTreePath(request.FilePath);

            if (!_fileTreeManager.TryGetNodeWithPath(requestPath, out var node))
            {
                _logger.LogWarning("File was not found in the file tree, skipping delete job creation.");

                return Task.FromResult(Array.Empty<Job>());
            }

            // The existence check must match the node kind, since a directory path makes a file
            // check return false and would let a delete job through for a folder still on disk.
            var isFile = node is FileTreeFile;
            var fileExistsLocally = isFile
                ? _fileOperationWrapper.FileExists(request.FilePath)
                : _fileOperationWrapper.DirectoryExists(request.FilePath);

            if (fileExistsLocally)
            {
                _logger.LogWarning("The file exists locally, skipping delete job creation.");

                return Task.FromResult(Array.Empty<Job>());
            }

            // A rename whose old path is the deleted path or lies under it means the folder's
            // contents were moved elsewhere (a merge), so the delete is not a real removal. The
            // test is case-insensitive and needs a separator after the prefix, so "C:\a" does not
            // match "C:\ab\x".
            var isDirectoryPossiblyMerged = allRequests.Any(
                r => r.OperationType == FileOperation.Rename
                     && r.OldFilePath.IsSubdirectoryOf(request.FilePath));

            if (isDirectoryPossiblyMerged)
            {
                _logger.LogWarning("Directory was probably merged, skipping delete job creation.");

                return Task.FromResult(Array.Empty<Job>());
            }

            // Files sort before folders, then longer paths before shorter, so a folder is only
            // deleted once its files and deeper folders are gone, e.g. "a\b\c.txt", "a\b", "a".
            var deleteJobs = CreateDeleteJobs(node, request.IsFromReconciler)
                .OrderByDescending(j => j.IsFile) // Make sure that all files are deleted before their parent folders
                .ThenByDescending(j => j.Path.Length) // Delete jobs first should be created for deeper folders
                .Cast<Job>()
                .ToArray();

            return Task.FromResult(deleteJobs);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to create delete jobs.");

            return Task.FromResult(Array.Empty<Job>());
        }
    }

    /// <summary>
    /// Lazily yields one job per descendant node, so each job is built when the caller's ordering
    /// enumerates it and not before.
    /// </summary>
    private IEnumerable<DeleteJob> CreateDeleteJobs(FileTreeNode rootNode, bool isFromReconciler)
    {
        // We take descendants to make sure that only those files that should be deleted from the file tree,
        // are the ones that we are creating jobs for.
        var descendants = rootNode.EnumerateDescendants();

        foreach (var node in descendants)
        {
            yield return _jobFactory.CreateDeleteJob(
                node!.Id,
                node.LockerId,
                _syncRootPathProvider.FromTreePath(node.Path),
                node is FileTreeFile,
                isFromReconciler);
        }
    }
}
