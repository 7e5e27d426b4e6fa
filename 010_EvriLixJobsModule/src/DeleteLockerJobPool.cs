/*
 * Deletes lockers one job at a time, first through the backend service and then from cloud
 * storage. A job whose backend deletion fails skips the cloud step and goes straight to the base
 * class's FinalizeJob. Jobs that succeed go through cloud deletion and then reach FinalizeJob as
 * well. Errors are stored on the job's Failure and reported, and they are not rethrown, so the
 * pipeline keeps running.
 */
using System;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

internal class DeleteLockerJobPool : JobPool<DeleteLockerJob>
{
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IExceptionHandler<DeleteLockerJobPool> _exceptionHandler;
    private readonly ILogger<DeleteLockerJobPool> _logger;
    private readonly ILockerDeleteService _lockerDeleteService;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IPropagatorBlock<DeleteLockerJob, DeleteLockerJob> _deletePipeline;

    public DeleteLockerJobPool(
        IJobsWriter jobsWriter,
        ICloudStorageService cloudStorageService,
        ILockerDeleteService lockerDeleteService,
        IFailureJobPool failureJobPool,
        IExceptionHandler<DeleteLockerJobPool> exceptionHandler,
        ILogger<DeleteLockerJobPool> logger,
        IPathHashConverter pathHashConverter) : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        _lockerDeleteService = lockerDeleteService;
        _cloudStorageService = cloudStorageService;
        _exceptionHandler = exceptionHandler;
        _pathHashConverter = pathHashConverter;
        _logger = logger;

        var options = new DataflowBlockOptionsBuilder();

        var rootDeletionBlock = new ActionBlock<DeleteLockerJob>(FinalizeJob, options.WithCapacity(-1).WithParallelism(1).Create());

        // The backend step runs one job at a time. The cloud step has a capacity of 10 and its
        // parallelism is set to -1.
        _deletePipeline = new TransformBlock<DeleteLockerJob, DeleteLockerJob>(DeleteLockerFromBackend, options.WithCapacity(-1).WithParallelism(1).Create());
        var cloudDeletionPipeline = new TransformBlock<DeleteLockerJob, DeleteLockerJob>(DeleteLockerFromCloudStorage, options.WithCapacity(10).WithParallelism(-1).Create());

        // The two predicates are complementary, so every job that leaves the backend step matches
        // exactly one link. A failed job never reaches cloud deletion.
        _deletePipeline.LinkTo(rootDeletionBlock, JobConstants.LINK_OPTIONS, job => job.Failure is not null);
        _deletePipeline.LinkTo(cloudDeletionPipeline, JobConstants.LINK_OPTIONS, job => job.Failure is null);
        cloudDeletionPipeline.LinkTo(rootDeletionBlock, JobConstants.LINK_OPTIONS);

        // This fires whenever the final block completes, faulted or not. Without an exception, it
        // reports a placeholder InvalidOperationException as critical.
        rootDeletionBlock.Completion.ContinueWith(task => _exceptionHandler.HandleAsCritical((Exception)task.Exception ?? new InvalidOperationException("No exception received"), "Data Flow pipeline completed"));
    }

    protected override ITargetBlock<DeleteLockerJob> StartBlock => _deletePipeline;

    /// <summary>
    /// The log shows the hashed path, not the raw one. On failure the job is marked failed and
    /// returned rather than thrown, so the routing predicates can send it straight to finalization.
    /// </summary>
    private async Task<DeleteLockerJob> DeleteLockerFromBackend(DeleteLockerJob lockerDeletion)
    {
        try
        {
            _logger.LogInformation("Deleting locker job for `{Id}`, `{Path}`", lockerDeletion.LockerId, _pathHashConverter.GetHashedPath(lockerDeletion.Path));
            await _lockerDeleteService.DeleteLocker(lockerDeletion);
        }
        catch (Exception ex)
        {
            lockerDeletion.Failure = ex;

            _exceptionHandler.HandleAsError(ex, $"Failed to delete locker from backend API, locker id: {lockerDeletion.LockerId}", critical: true);
        }

        return lockerDeletion;
    }

    /// <summary>
    /// A failure here is recorded on the job and then forwarded to FinalizeJob like a success. This
    /// step logs the path unhashed.
    /// </summary>
    private async Task<DeleteLockerJob> DeleteLockerFromCloudStorage(DeleteLockerJob deleteLockerJob)
    {
        try
        {
            _logger.LogDebug("Deleting locker {LockerPath} from cloud storage.", deleteLockerJob.Path);
            await _cloudStorageService.DeleteLocker(deleteLockerJob.LockerId);
        }
        catch (Exception ex)
        {
            deleteLockerJob.Failure = ex;

            _exceptionHandler.HandleAsError(ex, $"Failed to delete locker from cloud storage, locker id: {deleteLockerJob.LockerId}.", critical: true);
        }

        return deleteLockerJob;
    }
}
