/*
 * Decides when a create or update request may run. A request waits for a locker-creation job still
 * in progress on its locker, and for an upload job still running on the same file, cancelling that
 * upload first when the file has been written since the upload recorded its modification time;
 * otherwise the request runs immediately.
 */
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.JobsModule.Services.Amendment;

internal class UpdateAmendmentHandler : IAmendmentHandler
{
    private readonly IJobPool<UploadJob> _uploadJobPool;
    private readonly IJobPool<CreateLockerJob> _createLockerJobPool;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<UpdateAmendmentHandler> _logger;

    public UpdateAmendmentHandler(
        IJobPool<UploadJob> uploadJobPool,
        IJobPool<CreateLockerJob> createLockerJobPool,
        IFileOperationWrapper fileOperationWrapper,
        ISyncRootPathProvider syncRootPathProvider,
        IPathHashConverter pathHashConverter,
        ILogger<UpdateAmendmentHandler> logger)
    {
        _uploadJobPool = uploadJobPool;
        _createLockerJobPool = createLockerJobPool;
        _fileOperationWrapper = fileOperationWrapper;
        _syncRootPathProvider = syncRootPathProvider;
        _pathHashConverter = pathHashConverter;
        _logger = logger;
    }

    public bool DoesHandle(FileOperationRequest request) =>
        request.OperationType is FileOperation.Create or FileOperation.Update;

    public async Task<AmendmentResult> Handle(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        var lockerPath = _syncRootPathProvider.GetLockerPathFromAbsoluteFilePath(request.FilePath);
        // The locker check comes first, so a file in a locker still being created is postponed
        // even if an upload for it is running.
        var parentLockerJob = _createLockerJobPool.JobsInProgress.GetValueOrDefault(lockerPath);
        if (parentLockerJob is not null)
        {
            _logger.LogWarning(
                "parent locker is still being created, delaying add/update job for {Path}.",
                _pathHashConverter.GetHashedPath(request.FilePath));

            return new AmendmentResult
            {
                PostponedRun = [(parentLockerJob, request)],
                ImmediateRun = [],
            };
        }

        var runningJob = _uploadJobPool.JobsInProgress.GetValueOrDefault(request.FilePath);

        // No running job, or a running job for a non-file item, lets the request run at once.
        if (runningJob is not { IsFile: true })
        {
            return new AmendmentResult
            {
                PostponedRun = [],
                ImmediateRun = [request],
            };
        }

        _logger.LogInformation(
            "Received an operation request, which already has a running upload operation: id - {Id}, path - `{Path}`. Cancelling it and postponing the request.",
            runningJob.Id,
            _pathHashConverter.GetHashedPath(runningJob.Path));

        // Times are compared in whole Unix seconds: if the job recorded 100 and the file now
        // reports 160, the upload is stale and is cancelled; a rewrite within the same second
        // compares equal and the upload keeps going.
        if (_fileOperationWrapper.GetLastWriteTime(request.FilePath).ToUnixTimeSeconds() != runningJob.ModTime)
        {
            await runningJob.Cancel();
        }

        // Postponed in both cases, so the request is emitted again only after the running upload
        // finishes, cancelled or not.
        return new AmendmentResult
        {
            PostponedRun = [(runningJob, request)],
            ImmediateRun = [],
        };
    }
}
