/*
 * Turns a local delete into delete jobs for the tree node at that path and everything under it.
 * CreateJobs maps the local path to a tree path and looks up the node. It skips the delete if the
 * node is unknown, if the item is still on disk, or if a metadata update in the same batch shows
 * the folder was merged over. Otherwise CreateDeleteJobs lazily yields one job per node from
 * EnumerateDescendants. The jobs are then ordered so that files and deeper paths come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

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
        IFileOperationWrapper fileOperationWrapper
    )
    {
        _syncRootPathProvider = syncRootPathProvider;
        _fileTreeManager = fileTreeManager;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _jobFactory = jobFactory;
        _fileOperationWrapper = fileOperationWrapper;
    }

    /// <summary>
    /// Any failure, including one thrown while the lazy CreateDeleteJobs sequence is enumerated by
    /// the sort and ToArray, is reported through the exception handler and yields an empty array.
    /// </summary>
    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        try
        {
            var treePath = _syncRootPathProvider.ToTreePath(request.FilePath);
            if (!_fileTreeManager.TryGetNodeWithPath(treePath, out var node))
            {
                _logger.LogWarning("File was not found in the file tree, skipping delete job creation.");
                return Task.FromResult(Array.Empty<Job>());
            }

            // Check if file wasn't restored locally
            if (node is FileTreeFile
                    ? _fileOperationWrapper.FileExists(request.FilePath)
                    : _fileOperationWrapper.DirectoryExists(request.FilePath))
            {
                _logger.LogWarning("The file exists locally, skipping delete job creation.");
                return Task.FromResult(Array.Empty<Job>());
            }

            // Case where folder was overriden by copying another folder with placeholders
            if (allRequests.Any(r => r.OperationType == FileOperation.METADATA_UPDATE
                    && r.OldFilePath.IsSubdirectoryOf(request.FilePath)))
            {
                _logger.LogWarning("Directory was probably merged, skipping delete job creation.");
                return Task.FromResult(Array.Empty<Job>());
            }

            var deleteJobs = CreateDeleteJobs(node, request.IsFromReconciler);
            // Descending on IsFile puts files (true) before directories, then longer paths first.
            // For example, files A\C\d.txt (9 chars) and A\b.txt (7), then dirs A\C and A, come
            // out as A\C\d.txt, A\b.txt, A\C, A. A child directory always precedes its parent.
            var jobArray = deleteJobs.OrderByDescending(j => j.IsFile)
                .ThenByDescending(j => j.Path.Length).Cast<Job>().ToArray();

            return Task.FromResult(jobArray);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to create delete jobs.", true);
            return Task.FromResult(Array.Empty<Job>());
        }
    }

    /// <summary>
    /// Deferred with yield, so nothing runs until the caller enumerates. Each job carries the
    /// node's id, locker id, local path (converted back from the tree path) and whether it is a
    /// file.
    /// </summary>
    private IEnumerable<DeleteJob> CreateDeleteJobs(FileTreeNode rootNode, bool isFromReconciler)
    {
        foreach (var node in rootNode.EnumerateDescendants())
        {
            yield return _jobFactory.CreateDeleteJob(
                node.Id,
                node.LockerId,
                _syncRootPathProvider.FromTreePath(node.Path).ToString(),
                node is FileTreeFile,
                isFromReconciler);
        }
    }
}
