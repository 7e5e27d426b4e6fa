/*
 * Decides how a rename or update request fits with work already running, and returns which
 * requests run now and which wait on a job. Handle first cancels each running upload under the old
 * path and turns it into a rebased request postponed on that cancelled job. It then runs the
 * request immediately when the new path is in the sync root and no locker creation is running for
 * the old path. Otherwise it postpones the request on a running locker creation or upload at the
 * old path, or runs it immediately if neither exists.
 */
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.Amendment;

internal class RenameAmendmentHandler : IAmendmentHandler
{
    private readonly IJobPool<UploadJob> _uploadJobPool;

    private readonly IJobPool<CreateLockerJob> _createLockerJobPool;

    private readonly ILogger<RenameAmendmentHandler> _logger;

    private readonly ISyncRootPathProvider _syncRootPathProvider;

    public RenameAmendmentHandler(
        IJobPool<UploadJob> uploadJobPool,
        IJobPool<CreateLockerJob> createLockerJobPool,
        ILogger<RenameAmendmentHandler> logger,
        ISyncRootPathProvider syncRootPathProvider)
    {
        _uploadJobPool = uploadJobPool;
        _createLockerJobPool = createLockerJobPool;
        _logger = logger;
        _syncRootPathProvider = syncRootPathProvider;
    }

    public bool DoesHandle(FileOperationRequest request)
    {
        // Updates take the same path as renames, so both are matched against the job pools by
        // OldFilePath.
        return request.OperationType is FileOperation.Rename or FileOperation.Update;
    }

    public async Task<AmendmentResult> Handle(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        // This runs before the root check, so child uploads are cancelled and re-queued even for
        // locker renames, which themselves run immediately unless the locker is still being created.
        var removedJobs = await CancelRunningSubdirectoriesJobs(request).ToArrayAsync();
        // The new path decides whether this is a locker, but the pending creation job is looked up
        // by the old path.
        if (_syncRootPathProvider.IsInRoot(request.FilePath) && !_createLockerJobPool.JobsInProgress.ContainsKey(request.OldFilePath))
        {
            return new AmendmentResult
            {
                PostponedRun = removedJobs,
                ImmediateRun = [request],
            };
        }

        if (_createLockerJobPool.JobsInProgress.TryGetValue(request.OldFilePath, out var lockerJob))
        {
            _logger.LogDebug($"Postponing locker rename request, locker creation is still in progress, old path: {request.OldFilePath}, new path: {request.FilePath}");
            return new AmendmentResult
            {
                PostponedRun = removedJobs.Append((lockerJob, request)),
                ImmediateRun = Array.Empty<FileOperationRequest>(),
            };
        }

        // Upload jobs are looked up by exact path, so only an upload of the old path itself makes
        // this request wait here.
        if (!_uploadJobPool.JobsInProgress.TryGetValue(request.OldFilePath, out var runningJob))
        {
            return new AmendmentResult
            {
                PostponedRun = removedJobs,
                ImmediateRun = [request],
            };
        }

        _logger.LogDebug(
            "Received an operation request: {Request}, which already has a running upload operation: id - {Id}, path - `{Path}`. Postponing request.",
            request,
            runningJob.Id,
            runningJob.Path);

        // Unlike child uploads, the upload at the old path is not cancelled; the request is queued
        // to run after it.
        return new AmendmentResult
        {
            PostponedRun = removedJobs.Append((runningJob, request)),
            ImmediateRun = Array.Empty<FileOperationRequest>(),
        };
    }

    private async IAsyncEnumerable<(Job Job, FileOperationRequest Request)> CancelRunningSubdirectoriesJobs(
        FileOperationRequest request)
    {
        // Copying the values first means cancelling jobs cannot disturb the enumeration if the
        // pool changes meanwhile.
        var uploadJobs = _uploadJobPool.JobsInProgress.Values.ToArray();

        foreach (var job in uploadJobs)
        {
            if (!job.Path.IsSubdirectoryOf(request.OldFilePath))
            {
                continue;
            }
            // Example: old path C:\L\a, new path C:\L\b, child upload C:\L\a\x.txt gives
            // C:\L\b\x.txt.
            var newPath = job.Path.Replace(request.OldFilePath, request.FilePath);
            // The rebased request keeps the original operation type, and the child's current path
            // becomes its old path.
            var newRequest = new FileOperationRequest(request.OperationType, newPath, job.Path);

            _logger.LogDebug(
                "Received an operation request: {Request}, which already has a running child upload operation: id - {Id}, path - `{Path}`. Postponing new request {NewRequest}",
                request,
                job.Id,
                job.Path,
                newRequest);


            _logger.LogDebug(
                "Cancelling out already running child add operation. id - {Id}, path - `{Path}`",
                job.Id,
                job.Path);

            // Each cancellation is awaited before yielding, and Handle drains the sequence with
            // ToArrayAsync first, so all child uploads are cancelled before any result is
            // returned.
            await job.Cancel();


            yield return (job, newRequest);
        }
    }
}
