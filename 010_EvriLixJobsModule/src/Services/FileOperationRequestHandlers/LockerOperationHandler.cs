/*
 * Turns requests on a locker operation file into locker jobs. A delete becomes at most one
 * DeleteLockerJob, after checks against the file tree and the batch. A write becomes a rename job,
 * or a create job when the file has no cloud tag. A create becomes a create job, and every other
 * operation yields no jobs. For every non-delete operation, a read handle opened with
 * FileShare.ReadWrite is held until the method returns. A missing file or a sharing violation
 * while opening or handling gives an empty array with a log entry. Other exceptions also give an
 * empty array, but go through the exception handler.
 */
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Services.FileOperationRequestHandlers;

internal class LockerOperationHandler : IFileOperationRequestHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ILogger<LockerOperationHandler> _logger;
    private readonly IExceptionHandler<LockerOperationHandler> _exceptionHandler;
    private readonly IJobFactory _jobFactory;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public LockerOperationHandler(
        ICloudFilterApi cloudFilterApi,
        IFileTreeManager fileTreeManager,
        ILogger<LockerOperationHandler> logger,
        IExceptionHandler<LockerOperationHandler> exceptionHandler,
        IJobFactory jobFactory,
        ISyncRootPathProvider syncRootPathProvider,
        IFileOperationWrapper fileOperationWrapper)
    {
        _cloudFilterApi = cloudFilterApi;
        _fileTreeManager = fileTreeManager;
        _jobFactory = jobFactory;
        _syncRootPathProvider = syncRootPathProvider;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        try
        {
            // Opening the locker operation file in order to prevent some operations.
            // Some operations are forbidden (for example moving the .safenotes file) using different handler
            using var _ = request.OperationType is not FileOperation.Delete
                ? _fileOperationWrapper.OpenReadHandle(request.FilePath, FileShare.ReadWrite)
                : null;

            // No handle is opened for Delete, because the file is already gone from disk at that
            // point.
            switch (request.OperationType)
            {
                case FileOperation.Delete:
                    var deleteJob = CreateLockerDeleteJob(request, allRequests);

                    // A null from the delete checks becomes an empty array, not an array holding
                    // null.
                    return Task.FromResult(deleteJob is not null ? new Job[] { deleteJob } : []);
                case FileOperation.Write:
                    return Task.FromResult<Job[]>([CreateLockerRenameJob(request)]);
                case FileOperation.Create:
                    return Task.FromResult<Job[]>([CreateLockerCreateJob(request)]);
                default:
                    return Task.FromResult(Array.Empty<Job>());
            }
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            // Covers the file disappearing before its handle could be opened, and any not-found
            // error raised while building the job.
            _logger.LogDebug("File not found when trying to resolve a file operation request handler.");

            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Win32Exception e) when (e.IsSharingViolation())
        {
            // Another process holds the file in a mode that conflicts with the read handle. The
            // request gets no job in this handler.
            _logger.LogError(e, "Failed to resolve a handler for the file, as the file is in use.");

            return Task.FromResult(Array.Empty<Job>());
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, $"Failed to create locker jobs. Request type: {request.OperationType}");

            return Task.FromResult(Array.Empty<Job>());
        }
    }

    /// <summary>
    /// The locker id comes from the file's placeholder identity when it has one, and otherwise from
    /// a fresh Guid.NewGuid(). So a plain file with no placeholder info gets a brand new locker id.
    /// </summary>
    private CreateLockerJob CreateLockerCreateJob(FileOperationRequest request)
    {
        var metadata = _cloudFilterApi.GetBasicPlaceholderInfo(request.FilePath);
        var lockerId = metadata?.FileIdentity.LockerId ?? Guid.NewGuid();

        return _jobFactory.CreateLockerCreateJob(request.FilePath, lockerId);
    }

    private Job CreateLockerRenameJob(FileOperationRequest request)
    {
        // A written file without a cloud tag has no known identity yet, so it is handled as the
        // creation of a new locker.
        if (!_cloudFilterApi.HasCloudTag(request.FilePath))
        {
            return CreateLockerCreateJob(request);
        }

        // The null-forgiving operator relies on a tagged file always returning placeholder info.
        // The rename job keeps the stored Id and LockerId and carries the file's current path.
        var metadata = _cloudFilterApi.GetBasicPlaceholderInfo(request.FilePath)!;

        return _jobFactory.CreateLockerRenameJob(metadata.FileIdentity.Id, metadata.FileIdentity.LockerId, request.FilePath);
    }

    private DeleteLockerJob? CreateLockerDeleteJob(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        var path = _syncRootPathProvider.ToTreePath(request.FilePath);

        if (!_fileTreeManager.TryGetNodeWithPath(path, out var node))
        {
            _logger.LogWarning("Locker directory was not found in the file tree, skipping delete job creation.");

            return null;
        }

        // A node counts as a locker only when its Id equals its LockerId. Any other node is
        // ignored for locker deletion.
        if (node.Id != node.LockerId)
        {
            _logger.LogWarning("Processed node is not a locker. Id and LockerId fields are different.");

            return null;
        }

        // A rename in the same batch whose old path lies under the deleted path means the contents
        // moved elsewhere, so no locker delete job is created.
        var isDirectoryPossiblyMerged = allRequests.Any(r => r.OperationType is FileOperation.Rename
            && r.OldFilePath.IsSubdirectoryOf(request.FilePath));
        if (isDirectoryPossiblyMerged)
        {
            _logger.LogWarning("Directory was probably merged, skipping delete job creation.");

            return null;
        }

        // node.Id and node.LockerId are equal here because of the check above.
        return _jobFactory.CreateLockerDeleteJob(node.Id, node.LockerId, request.FilePath);
    }
}
