using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

/// <summary>
/// Delays UpdateJobs when a file has been updated while an UploadJob is in progress. It cancels the current UploadJob if
/// the file has been modified since, and postpones the request until the running job finishes. Requests for files whose
/// parent locker is still being created are postponed until the locker creation job finishes.
/// </summary>
/// <param name="uploadJobPool">Used to get the upload job related to the file</param>
/// <param name="fileOperationWrapper">Used to get the current file modification time</param>
/// <remarks>
/// The file operations handled are Update and RenameToLocker.
/// </remarks>
internal class UpdateAmendmentHandler : IAmendmentHandler {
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
        ILogger<UpdateAmendmentHandler> logger) {
        _uploadJobPool = uploadJobPool;
        _createLockerJobPool = createLockerJobPool;
        _fileOperationWrapper = fileOperationWrapper;
        _syncRootPathProvider = syncRootPathProvider;
        _pathHashConverter = pathHashConverter;
        _logger = logger;
    }

    /// <summary>
    /// Returns false if the requested handled does not handle this type of request.
    /// </summary>
    public bool DoesHandle(FileOperationRequest request)
        => request.OperationType is FileOperation.Update or FileOperation.RenameToLocker;

    /// <summary>
    /// Checks if the file which was modified is already being worked on by an UploadJob. If the modification times of
    /// the running job and the current file differ, the running job is cancelled. In either case the request is
    /// postponed until the running job finishes.
    /// </summary>
    public async Task<AmendmentResult> Handle(FileOperationRequest request, FileOperationRequest[] allRequests) {
        // The locker check runs before the upload lookup, so a request under a locker that is
        // still being created waits for that job even when no upload for the file is running.
        var lockerPath = _syncRootPathProvider.GetLockerPathFromAbsoluteFilePath(request.FilePath);
        if (_createLockerJobPool.JobsInProgress.TryGetValue(lockerPath.ToString(), out var runningLockerJob)) {
            _logger.LogWarning("parent locker is still being created, delaying add/update job for {Path}.",
                _pathHashConverter.GetHashedPath(request.FilePath));
            return new AmendmentResult {
                PostponedRun = new[] { (runningLockerJob as Job, request) }, ImmediateRun = Array.Empty<FileOperationRequest>()
            };
        }

        // With no upload running for this exact path, nothing can conflict and the request runs
        // right away.
        if (!_uploadJobPool.JobsInProgress.TryGetValue(request.FilePath, out var runningJob)) {
            return new AmendmentResult {
                PostponedRun = Array.Empty<(Job, FileOperationRequest)>(), ImmediateRun = new[] { request }
            };
        }

        // A running job that is not a file never blocks the request, so folder uploads do not hold
        // up updates.
        if (!runningJob.IsFile) {
            return new AmendmentResult {
                PostponedRun = Array.Empty<(Job, FileOperationRequest)>(), ImmediateRun = new[] { request }
            };
        }

        _logger.LogInformation(
            """
            Received an operation request, which already has a running upload operation: id - {Id}, path - `{Path}`. Cancelling it and postponing the request.
            """,
            runningJob.Id,
            _pathHashConverter.GetHashedPath(runningJob.Path));

        // Modification times are compared in whole Unix seconds, so two writes within the same
        // second count as unchanged and the running upload is left to finish.
        if (_fileOperationWrapper.GetLastWriteTime(request.FilePath).ToUnixTimeSeconds() != runningJob.ModTime) {
            await runningJob.Cancel();
        }

        // The request is postponed whether or not the job was cancelled; it reruns only after the
        // running job ends, which keeps two uploads of one path from overlapping.
        return new AmendmentResult {
            PostponedRun = new[] { (runningJob as Job, request) }, ImmediateRun = Array.Empty<FileOperationRequest>()
        };
    }
}
