/*
 * Renames lockers through a Dataflow chain that starts at `StartBlock`, which is the rename block.
 * Up to ten renames run at once; a job whose rename failed goes straight to `FinalizeJob`, and
 * every other job has its placeholder converted or marked in sync. Successful jobs are then
 * grouped by ten or by one-second windows, and each group triggers one file tree reload before its
 * jobs reach `FinalizeJob` one at a time. Only the rename step sets `Failure`, so later errors are
 * logged without changing a job's route.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Constants;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.DataflowBlocks;
using EvriLix.JobsModule.Helpers;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;

namespace EvriLix.JobsModule.Services.JobPools;

internal class RenameLockerJobPool : JobPool<RenameLockerJob>
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ILogger<RenameLockerJobPool> _logger;
    private readonly IPathHashConverter _pathHashConverter;
    /// <summary>
    /// Entry block of the chain; `StartBlock` returns it, so every job starts with the rename step.
    /// </summary>
    private readonly IPropagatorBlock<RenameLockerJob, RenameLockerJob> _renamePipeline;
    private readonly ILockerRenameService _lockerRenameService;
    private readonly IExceptionHandler<RenameLockerJobPool> _exceptionHandler;
    private readonly IFileTreeManager _fileTreeManager;

    public RenameLockerJobPool(IJobsWriter jobsWriter,
        ILockerRenameService lockerRenameService,
        IFailureJobPool failureJobPool,
        ICloudFilterApi cloudFilterApi,
        IFileTreeManager fileTreeManager,
        ILogger<RenameLockerJobPool> logger,
        IPathHashConverter pathHashConverter,
        IExceptionHandler<RenameLockerJobPool> exceptionHandler) : base(failureJobPool,
        pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        _fileTreeManager = fileTreeManager;
        _exceptionHandler = exceptionHandler;
        _lockerRenameService = lockerRenameService;
        _pathHashConverter = pathHashConverter;
        _cloudFilterApi = cloudFilterApi;
        _logger = logger;
        var blockOptionsBuilder = new DataflowBlockOptionsBuilder();

        // Final block of every path; with parallelism 1, `FinalizeJob` calls never overlap.
        var output = new ActionBlock<RenameLockerJob>(FinalizeJob, blockOptionsBuilder
            .WithCapacity(DataflowBlockOptions.Unbounded)
            .WithParallelism(1)
            .Create());

        _renamePipeline = new TransformBlock<RenameLockerJob, RenameLockerJob>(RenameLocker,
            blockOptionsBuilder
                .WithCapacity(DataflowBlockOptions.Unbounded)
                .WithParallelism(10) // process with 10 threads
                .Create());

        var changeLockerPlaceholder = new TransformBlock<RenameLockerJob, RenameLockerJob>(UpdatePlaceholder,
            blockOptionsBuilder
                .WithCapacity(DataflowBlockOptions.Unbounded)
                .WithParallelism(DataflowBlockOptions.Unbounded) // unbound
                .Create());

        // Emits a batch once ten jobs arrive or one second passes, so a burst of renames triggers
        // one tree reload per batch rather than one per job.
        var batch = BatchBlockEx.Create<RenameLockerJob>(10, TimeSpan.FromSeconds(1));

        // Capacity 1 holds back later batches while one waits to be taken.
        var reloadBatchedLockers = new TransformManyBlock<RenameLockerJob[], RenameLockerJob>(ReloadTree,
            blockOptionsBuilder
                .WithCapacity(1)
                .WithParallelism(DataflowBlockOptions.Unbounded)
                .Create());

        // The two filters are complementary, so each job matches exactly one link; a job matching
        // neither would stay in the block's output buffer and stall the jobs behind it.
        _renamePipeline.LinkTo(changeLockerPlaceholder, JobConstants.LINK_OPTIONS, j => j.Failure == null);
        _renamePipeline.LinkTo(output, JobConstants.LINK_OPTIONS, j => j.Failure != null);
        changeLockerPlaceholder.LinkTo(batch, JobConstants.LINK_OPTIONS);
        batch.LinkTo(reloadBatchedLockers, JobConstants.LINK_OPTIONS);
        reloadBatchedLockers.LinkTo(output, JobConstants.LINK_OPTIONS);

        // Any completion of the last block, faulted or not, means the chain has stopped taking
        // jobs, so it is reported as critical.
        output.Completion.ContinueWith(task =>
        {
            // A completed task carries no exception, so an `InvalidOperationException` is created
            // for the report.
            _exceptionHandler.HandleAsCritical(task.Exception ?? new InvalidOperationException("No exception received"),
                "Data Flow pipeline completed");
        });
    }


    protected override ITargetBlock<RenameLockerJob> StartBlock => _renamePipeline;

    private async Task<RenameLockerJob> RenameLocker(RenameLockerJob lockerRename)
    {
        try
        {
            _logger.LogInformation("Renaming locker job for `{Id}`, new path -> `{Path}`", lockerRename.LockerId,
                _pathHashConverter.GetHashedPath(lockerRename.Path));
            // An exception here is caught below, so the job is still returned and moves on down
            // the chain.
            await _lockerRenameService.RenameLocker(lockerRename);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to rename locker, path: `" +
                                               _pathHashConverter.GetHashedPath(lockerRename.Path) + "`");
            // A non-null `Failure` sends this job past the placeholder and reload steps straight
            // to `FinalizeJob`.
            lockerRename.Failure = e;
        }

        return lockerRename;
    }

    private RenameLockerJob UpdatePlaceholder(RenameLockerJob renameJob)
    {
        try
        {
            // A path without a cloud tag is converted to a placeholder, and the in-sync call is
            // skipped for it.
            if (!_cloudFilterApi.HasCloudTag(renameJob.Path))
            {
                _logger.LogDebug("Locker rename job `{Path}` doesn't have a placeholder, creating it.",
                    renameJob.Path);
                var fileIdentity = new Shared.Data.Models.CloudFilter.FileIdentity
                {
                    Id = renameJob.FileId,
                    LockerId = renameJob.LockerId,
                };
                _cloudFilterApi.ConvertToPlaceholder(renameJob.Path, fileIdentity, true);
                return renameJob;
            }

            _logger.LogDebug("Locker rename job `{Path}` has a placeholder, setting in-sync.", renameJob.Path);
            _cloudFilterApi.SetInSyncState(renameJob.Path, true);
        }
        catch (Exception e)
        {
            // Only logged; `Failure` stays unset, so the job still goes on to the batch and tree
            // reload.
            _logger.LogWarning(e,
                "Failed to change in-sync status for `{Path}`",
                _pathHashConverter.GetHashedPath(renameJob.Path)
            );
        }

        return renameJob;
    }

    private async Task<IEnumerable<RenameLockerJob>> ReloadTree(RenameLockerJob[] jobs)
    {
        try
        {
            _logger.LogDebug("{JobPool}: reloading file tree", nameof(RenameLockerJobPool));
            // One reload serves the whole batch.
            await _fileTreeManager.LoadTree();
            return jobs;
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to reload tree after renaming lockers");
            // The jobs are returned even when the reload fails, so the batch still reaches
            // `FinalizeJob`.
            return jobs;
        }
    }
}
