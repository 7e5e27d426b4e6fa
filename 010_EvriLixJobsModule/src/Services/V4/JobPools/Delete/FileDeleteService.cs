using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services.V4.JobPools.Delete;

internal class FileDeleteService : IFileDeleteService
{
    private readonly IRalveRiaDeleteOperations _ralveRiaDeleteOperations;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IJobsWriterV4 _jobsWriter;
    private readonly ILogger<FileDeleteService> _logger;
    private readonly IDebugDelayService _debugDelayService;

    public FileDeleteService(
        IRalveRiaDeleteOperations ralveRiaDeleteOperations,
        IPathHashConverter pathHashConverter,
        IJobsWriterV4 jobsWriter,
        ILogger<FileDeleteService> logger,
        IDebugDelayService debugDelayService)
    {
        _ralveRiaDeleteOperations = ralveRiaDeleteOperations;
        _pathHashConverter = pathHashConverter;
        _jobsWriter = jobsWriter;
        _logger = logger;
        _debugDelayService = debugDelayService;
    }

    /// <summary>
    /// Executes the remote node deletion for a prepared <paramref name="deleteJob"/>.
    /// Routes RalveRia-specific failures through the shared error handler and records progress on the job.
    /// </summary>
    /// <param name="deleteJob">The delete job produced by <see cref="FileDeletePrepareService"/></param>
    public async Task Delete(DeleteJobV4 deleteJob)
    {
        var hashedPath = _pathHashConverter.GetHashedPath(deleteJob.FileSystemPath);

        try
        {
            _logger.LogInformation(
                "Starting the delete job for `{Path}`. NodeId: `{NodeId}`. Sequence: `{Sequence}`",
                hashedPath,
                deleteJob.NodeId,
                deleteJob.NodeReference.Sequence);
            // A cancel during the delay is handled as a general failure below, because it is not
            // an RalveRiaException.
            await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeRemoteDelete, deleteJob.CancellationToken).ConfigureAwait(false);
            var operation = _ralveRiaDeleteOperations.DeleteNode(
                deleteJob.NodeReference,
                DeletionType.Remote,
                deleteJob.CancellationToken
            );
            // The progress source has to be set before the job is added to the writer.
            deleteJob.ProgressObservable = operation.Progress;
            _jobsWriter.AddJob(deleteJob);
            await operation.Operation();
        }
        catch (RalveRiaException ex) when (RalveRiaErrorHandler.CanHandle(ex))
        {
            // The shared handler decides what is recorded on the job for RalveRia errors it knows.
            // Any other error becomes Failure below.
            await RalveRiaErrorHandler.HandleAsync(ex, deleteJob, _logger, hashedPath, "delete");
        }
        catch (Exception ex)
        {
            deleteJob.Failure = ex;
            _logger.LogWarning(
                "Failed to delete `{Path}`: {FailureType}. NodeId: `{NodeId}`. Sequence: `{Sequence}`",
                hashedPath,
                ex.GetType().Name,
                deleteJob.NodeId,
                deleteJob.NodeReference.Sequence);
        }
    }
}
