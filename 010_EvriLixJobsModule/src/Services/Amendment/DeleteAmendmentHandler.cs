using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.Amendment;

/// <summary>
/// Adjusts a pending delete against running jobs: drops it when a wider delete already covers it,
/// postpones it behind a vault creation or file upload on the same path, and otherwise runs it at
/// once.
/// </summary>
internal class DeleteAmendmentHandler : IAmendmentHandler
{
    private readonly IJobPool<UploadJob> _uploadJobPool;

    private readonly IJobPool<DeleteLockerJob> _deleteLockerJobPool;

    private readonly IJobPool<CreateLockerJob> _createLockerJobPool;

    private readonly IJobPool<DeleteJob> _deleteJobPool;

    private readonly ISyncRootPathProvider _syncRootPathProvider;

    private readonly ILogger<DeleteAmendmentHandler> _logger;

    public DeleteAmendmentHandler(
        IJobPool<UploadJob> uploadJobPool,
        IJobPool<DeleteLockerJob> deleteLockerJobPool,
        IJobPool<CreateLockerJob> createLockerJobPool,
        IJobPool<DeleteJob> deleteJobPool,
        ISyncRootPathProvider syncRootPathProvider,
        ILogger<DeleteAmendmentHandler> logger)
    {
        _uploadJobPool = uploadJobPool;
        _deleteLockerJobPool = deleteLockerJobPool;
        _createLockerJobPool = createLockerJobPool;
        _deleteJobPool = deleteJobPool;
        _syncRootPathProvider = syncRootPathProvider;
        _logger = logger;
    }

    public bool DoesHandle(FileOperationRequest request)
    {
        return request.OperationType is FileOperation.Delete;
    }

    public async Task<AmendmentResult> Handle(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        // A path directly in the sync root is a whole locker, so the checks below treat locker
        // deletes and deletes of items inside a locker differently.
        var isDeleteLockerRequest = _syncRootPathProvider.IsInRoot(request.FilePath);
        var parentLockerPath = _syncRootPathProvider.GetLockerPathFromAbsoluteFilePath(request.FilePath);

        // Only child deletes are dropped here; a locker delete must still run even while another
        // locker delete is in progress.
        if (!isDeleteLockerRequest &&
            _deleteLockerJobPool.JobsInProgress.TryGetValue(parentLockerPath, out var runningLockerJob))
        {
            // Locker delete is a part of delete lockers, we can safely ignore this request.
            return AmendmentResult.Empty();
        }

        // The locker-level delete in the same batch removes this item as well, so running it
        // separately would duplicate work.
        if (!isDeleteLockerRequest &&
            allRequests.Any(x => x.OperationType is FileOperation.Delete && x.FilePath == parentLockerPath))
        {
            // There is a delete locker operation, we can safely ignore the request.
            return AmendmentResult.Empty();
        }

        // A path counts as covered when any delete in the batch targets one of its ancestors, or a
        // delete job for the exact path is already running.
        if (!isDeleteLockerRequest && (AnyRequestWithParent(request, allRequests) || AlreadyInProgress(request)))
        {
            // There is already a delete request for the parent file or directory.
            // Or the current operation is already in progress, we can safely skip.
            // We skip only child delete requests and not locker delete requests.
            return AmendmentResult.Empty();
        }

        // Deleting a locker that is still being created has to wait for the creation job, so it is
        // postponed behind that job.
        if (isDeleteLockerRequest && _createLockerJobPool.JobsInProgress.TryGetValue(request.FilePath, out var job))
        {
            return new AmendmentResult
            {
                PostponedRun = [(job, request)],
                ImmediateRun = Array.Empty<FileOperationRequest>(),
            };
        }

        // Lookup is by the exact path; with no upload running there, nothing conflicts and the
        // delete runs now.
        if (!_uploadJobPool.JobsInProgress.TryGetValue(request.FilePath, out var runningJob))
        {
            return new AmendmentResult
            {
                PostponedRun = Array.Empty<(Job Job, FileOperationRequest Request)>(),
                ImmediateRun = [request],
            };
        }

        // A directory upload is not cancelled; the delete runs alongside it.
        if (!runningJob.IsFile)
        {
            // If the already running upload operation is a directory upload, we can simple delete it.
            return new AmendmentResult
            {
                PostponedRun = Array.Empty<(Job Job, FileOperationRequest Request)>(),
                ImmediateRun = [request],
            };
        }

        _logger.LogDebug(
            "Received delete file request: {Request}, but the files has a running upload operation: id - {Id}, path - `{Path}`. " +
            "Cancelling it and postponing the delete request.",
            request,
            runningJob.Id,
            runningJob.Path);

        // The file upload is cancelled before the delete is postponed behind it, so the delete
        // does not race a half-written upload.
        await runningJob.Cancel();

        // We don't need to remove the request from active operations
        // because delete event will be received for it.
        return new AmendmentResult
        {
            PostponedRun = [(runningJob, request)],
            ImmediateRun = Array.Empty<FileOperationRequest>(),
        };
    }

    /// <summary>
    /// True when another delete in the batch targets an ancestor of this request's path.
    /// </summary>
    private static bool AnyRequestWithParent(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        return allRequests.Any(x => x.OperationType is FileOperation.Delete && PathHelper.IsChildOrDescendant(x.FilePath, request.FilePath));
    }

    private bool AlreadyInProgress(FileOperationRequest request)
    {
        return _deleteJobPool.JobsInProgress.ContainsKey(request.FilePath);
    }
}
