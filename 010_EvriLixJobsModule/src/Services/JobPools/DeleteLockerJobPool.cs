/*
 * Deletes lockers one job at a time: first through the backend locker service, then from cloud
 * storage, then FinalizeJob. A job that fails at the backend step gets its Failure set and goes
 * straight to finalization, skipping cloud storage. Errors are caught in each step and recorded on
 * the job, so every job reaches the finalize block whatever happens.
 */
using System;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Constants;
using EvriLix.JobsModule.Helpers;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.Exceptions;

namespace EvriLix.JobsModule.Services.JobPools;

internal class DeleteLockerJobPool : JobPool<DeleteLockerJob>
{
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IExceptionHandler<DeleteLockerJobPool> _exceptionHandler;
    private readonly ILogger<DeleteLockerJobPool> _logger;
    private readonly ILockerDeleteService _lockerDeleteService;
    private readonly IPathHashConverter _pathHashConverter;
    /// <summary>
    /// Entry block that runs the backend deletion; it is built in the constructor because the two
    /// conditional links below depend on it.
    /// </summary>
    private readonly IPropagatorBlock<DeleteLockerJob, DeleteLockerJob> _deletePipeline;

    public DeleteLockerJobPool(
        IJobsWriter jobsWriter,
        ICloudStorageService cloudStorageService,
        ILockerDeleteService lockerDeleteService,
        IFailureJobPool failureJobPool,
        IExceptionHandler<DeleteLockerJobPool> exceptionHandler,
        ILogger<DeleteLockerJobPool> logger,
        IPathHashConverter pathHashConverter)
        : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        _lockerDeleteService = lockerDeleteService;
        _cloudStorageService = cloudStorageService;
        _exceptionHandler = exceptionHandler;
        _pathHashConverter = pathHashConverter;
        _logger = logger;

        var optionsBuilder = new DataflowBlockOptionsBuilder();
        var finalizeBlock = new ActionBlock<DeleteLockerJob>(FinalizeJob, optionsBuilder
            .WithCapacity(DataflowBlockOptions.Unbounded)
            .WithParallelism(1)
            .Create());
        // Backend deletions run one at a time with no limit on queued jobs.
        _deletePipeline = new TransformBlock<DeleteLockerJob, DeleteLockerJob>(DeleteLockerFromBackend, optionsBuilder
            .WithCapacity(DataflowBlockOptions.Unbounded)
            .WithParallelism(1)
            .Create());
        var deleteLockerFromCloudStorageBlock = new TransformBlock<DeleteLockerJob, DeleteLockerJob>(DeleteLockerFromCloudStorage, optionsBuilder
            .WithCapacity(10)
            .WithParallelism(DataflowBlockOptions.Unbounded)
            .Create());

        // The two predicates test Failure for null and non-null, so each job output by the backend
        // step matches exactly one link.
        _deletePipeline.LinkTo(finalizeBlock, JobConstants.LINK_OPTIONS, j => j.Failure != null);
        _deletePipeline.LinkTo(deleteLockerFromCloudStorageBlock, JobConstants.LINK_OPTIONS, j => j.Failure == null);
        // Cloud-storage deletions can run in parallel with at most 10 jobs waiting, and both the
        // success and the failure path end in the same finalize block.
        deleteLockerFromCloudStorageBlock.LinkTo(finalizeBlock, JobConstants.LINK_OPTIONS);
        // Any completion of the finalize block is reported as critical; without an exception, a
        // new InvalidOperationException is passed so the handler always gets one.
        finalizeBlock.Completion.ContinueWith(task =>
            _exceptionHandler.HandleAsCritical(task.Exception ?? new InvalidOperationException("No exception received"), "Data Flow pipeline completed"));
    }

    protected override ITargetBlock<DeleteLockerJob> StartBlock => _deletePipeline;

    /// <summary>
    /// The job is returned in every case; its Failure decides which of the two links it takes next.
    /// </summary>
    private async Task<DeleteLockerJob> DeleteLockerFromBackend(DeleteLockerJob lockerDeletion)
    {
        try
        {
            // The path is logged through the hash converter rather than as plain text.
            _logger.LogInformation("Deleting locker job for `{Id}`, `{Path}`", lockerDeletion.LockerId, _pathHashConverter.GetHashedPath(lockerDeletion.Path));
            await _lockerDeleteService.DeleteLocker(lockerDeletion);
        }
        catch (Exception e)
        {
            lockerDeletion.Failure = e;
            _exceptionHandler.HandleAsError(e, $"Failed to delete locker from backend API, locker id: {lockerDeletion.LockerId}");
        }

        return lockerDeletion;
    }

    /// <summary>
    /// Reached only by jobs whose backend deletion succeeded.
    /// </summary>
    private async Task<DeleteLockerJob> DeleteLockerFromCloudStorage(DeleteLockerJob deleteLockerJob)
    {
        try
        {
            _logger.LogDebug("Deleting locker {LockerPath} from cloud storage.", deleteLockerJob.Path);
            await _cloudStorageService.DeleteLocker(deleteLockerJob.LockerId);
        }
        catch (Exception e)
        {
            // A failure here is recorded on the job, which then goes to the finalize block like a
            // successful job.
            deleteLockerJob.Failure = e;
            _exceptionHandler.HandleAsError(e, $"Failed to delete locker from cloud storage, locker id: {deleteLockerJob.LockerId}.");
        }

        return deleteLockerJob;
    }
}
