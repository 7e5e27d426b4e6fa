using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using EvriLix.Shared.Core;

namespace EvriLix.JobsModule;

internal class RenameAmendmentHandler : IAmendmentHandler
{
    private readonly IJobPool<UploadJob> _uploadJobPool;
    private readonly IJobPool<CreateLockerJob> _createLockerJobPool;
    private readonly ILogger<RenameAmendmentHandler> _logger;
    private readonly ISyncRootPathProvider _syncRootPathProvider;


    public RenameAmendmentHandler(IJobPool<UploadJob> uploadJobPool, IJobPool<CreateLockerJob> createLockerJobPool,
        ILogger<RenameAmendmentHandler> logger,
        ISyncRootPathProvider syncRootPathProvider)
    {
        _uploadJobPool = uploadJobPool;
        _createLockerJobPool = createLockerJobPool;
        _logger = logger;
        _syncRootPathProvider = syncRootPathProvider;
    }

    public bool DoesHandle(FileOperationRequest request)
        => request.OperationType is FileOperation.Move or FileOperation.Rename;

    /// <summary>
    /// Child uploads under the old path are cancelled first, on every branch, including the in-root
    /// branch, and their re-targeted requests are postponed until each cancelled job ends.
    /// </summary>
    public async Task<AmendmentResult> Handle(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        // ToArrayAsync drains the iterator here, so every child upload is cancelled before any
        // branch below returns.
        var childRequests = await CancelRunningSubdirectoriesJobs(request).ToArrayAsync();

        // DO NOT repalce this with something like `MountedRoot is not null`
        if (_syncRootPathProvider.IsInRoot(request.FilePath) && !_createLockerJobPool.JobsInProgress.ContainsKey(request.OldFilePath))
        {
            return new AmendmentResult
            {
                PostponedRun = childRequests,
                ImmediateRun = [request],
            };
        }

        // if there creation rename is still in progress - we should postpone the rename
        if (_createLockerJobPool.JobsInProgress.TryGetValue(request.OldFilePath, out var createLockerJob))
        {
            _logger.LogDebug(
                $"Postponing locker rename request, locker creation is still in progress, old path: {request.OldFilePath}, new path: {request.FilePath}");
            return new AmendmentResult
            {
                PostponedRun = childRequests.Append((createLockerJob, request)),
                ImmediateRun = []
            };
        }

        // if there no upload for that, run the request right away
        if (!_uploadJobPool.JobsInProgress.TryGetValue(request.OldFilePath, out var uploadJob))
        {
            return new AmendmentResult
            {
                PostponedRun = childRequests,
                ImmediateRun = [request],
            };
        }

        _logger.LogDebug(
            "Received an operation request: {Request}, which already has a running upload operation: id - {Id}, path - `{Path}`. Postponing request.",
            request, uploadJob.Id, uploadJob.Path);

        // Unlike a delete, the running upload is not cancelled, so this rename waits for it to end
        // by itself.
        return new AmendmentResult
        {
            PostponedRun = childRequests.Append((uploadJob, request)),
            ImmediateRun = [],
        };
    }

    private async IAsyncEnumerable<(Job job, FileOperationRequest cancelledRequest)> CancelRunningSubdirectoriesJobs(
        FileOperationRequest request)
    {
        // Case: when folder has a lot of files and we changed the folder name, we should cancel all jobs
        var jobs = _uploadJobPool.JobsInProgress.Values.ToArray();

        foreach (var uploadJob in jobs)
        {
            if (!uploadJob.Path.IsSubdirectoryOf(request.OldFilePath))
                continue;

            // String.Replace swaps every occurrence of the old path, not only the prefix. For
            // example, "/a/b.txt" renamed from "/a" to "/c" gives "/c/b.txt".
            var newPath = uploadJob.Path.Replace(request.OldFilePath, request.FilePath);
            var newRequest = new FileOperationRequest(
                request.OperationType,
                newPath,
                uploadJob.Path);

            _logger.LogDebug(
                "Received an operation request: {Request}, which already has a running child upload operation: id - {Id}, path - `{Path}`. Postponing new request {NewRequest}",
                request, uploadJob.Id, uploadJob.Path, newRequest);
            _logger.LogDebug(
                "Cancelling out already running child add operation. id - {Id}, path - `{Path}`",
                uploadJob.Id, uploadJob.Path);

            // Each child is cancelled before it is yielded, so the caller's postponed request
            // fires once that job's observable ends.
            await uploadJob.Cancel();

            yield return (uploadJob, newRequest);
        }
    }
}
