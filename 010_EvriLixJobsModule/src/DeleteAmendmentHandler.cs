using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.JobsModule;

internal class DeleteAmendmentHandler : IAmendmentHandler
{
    private readonly IJobPool<UploadJob> _uploadJobPool;
    private readonly IJobPool<DeleteLockerJob> _deleteLockerJobPool;
    private readonly IJobPool<CreateLockerJob> _createLockerJobPool;
    private readonly IJobPool<DeleteJob> _deleteJobPool;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly ILogger<DeleteAmendmentHandler> _logger;

    public DeleteAmendmentHandler(IJobPool<UploadJob> uploadJobPool, IJobPool<DeleteLockerJob> deleteLockerJobPool,
        IJobPool<CreateLockerJob> createLockerJobPool, IJobPool<DeleteJob> deleteJobPool,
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

    public bool DoesHandle(FileOperationRequest request) => request.OperationType is FileOperation.Delete;

    /// <summary>
    /// The checks run in order and the first match decides the result. Non-locker requests are
    /// dropped if a parent locker is being deleted or a covering delete exists. Locker deletes wait
    /// for a running locker creation. Anything else runs at once unless a file upload must be
    /// cancelled first.
    /// </summary>
    public async Task<AmendmentResult> Handle(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        bool isLocker = _syncRootPathProvider.IsInRoot(request.FilePath);
        var parentLockerPath = _syncRootPathProvider.GetLockerPathFromAbsoluteFilePath(request.FilePath).ToString();

        // Here we trying to understand if locker delete job was already created
        // if it was created - we already have a container locker delete for all files which are siblings for this locker
        if (!isLocker && _deleteLockerJobPool.JobsInProgress.TryGetValue(
                parentLockerPath,
                out var parentDeleteLockerJob))
        {
            //skip delete file is parent locker locker are still present
            return AmendmentResult.Empty();
        }

        // we don't call delete for siblings when already have the locker delete call
        if (!isLocker &&
            allRequests.Any(x => x.OperationType is FileOperation.Delete &&
                                 x.FilePath == parentLockerPath))
        {
            return AmendmentResult.Empty();
        }

        // if there is another removal request in progress that contains this file - no action is required
        if (!isLocker)
        {
            // Dropped when any delete in the batch covers this path as a descendant, or when a
            // delete for the same path is already running.
            if (AnyRequestWithParent(request, allRequests) || AlreadyInProgress(request))
                return AmendmentResult.Empty();
        }

        // Only lockers are checked against running locker creations; the pool is keyed by the
        // locker's own path.
        if (isLocker && _createLockerJobPool.JobsInProgress.TryGetValue(request.FilePath, out var job))
        {
            // if it is locker and creation locker is still in progress.
            // postpose delete, so we guarantee that locker will be deleted after creation - `file is not on server` 
            // or uploaded - `session revoked`
            return new AmendmentResult
            {
                PostponedRun = [(job, request)],
                ImmediateRun = [],
            };
        }

        // if there no upload for that. make a delete
        if (!_uploadJobPool.JobsInProgress.TryGetValue(request.FilePath, out var uploadJob))
        {
            return new AmendmentResult
            {
                PostponedRun = [],
                ImmediateRun = [request],
            };
        }

        // if it is not file - upload for removing directory - we don't need removal process
        if (!uploadJob.IsFile)
        {
            return new AmendmentResult
            {
                PostponedRun = [],
                ImmediateRun = [request],
            };
        }


        _logger.LogDebug(
            "Received delete file request: {Request}, but the files has a running upload operation: id - {Id}, path - `{Path}`. Cancelling it and postponing the delete request.",
            request, uploadJob.Id, uploadJob.Path);

        // Cancelled before returning so the postponed delete fires once the upload observable
        // ends. Without the cancel, the delete would wait for the whole upload.
        await uploadJob.Cancel();
        return new AmendmentResult
        {
            PostponedRun = [(uploadJob, request)],
            ImmediateRun = [],
        };
    }

    private static bool AnyRequestWithParent(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        return allRequests.Any(x =>
            x.OperationType == FileOperation.Delete
            && PathHelper.IsChildOrDescendant(x.FilePath, request.FilePath));
    }

    private bool AlreadyInProgress(FileOperationRequest request)
    {
        return _deleteJobPool.JobsInProgress.ContainsKey(request.FilePath);
    }
}
