/*
 * Deletes jobs in batches through a chain of dataflow blocks. Incoming jobs are grouped into
 * arrays and sorted, then the file jobs among them are removed from cloud storage in one bulk call
 * per batch. Jobs are then regrouped, persisted to the file tree, and handed one by one to
 * FinalizeJob. A failure at any stage is recorded on the job's Failure property rather than
 * thrown, so later stages skip that job and it still reaches finalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Constants;
using EvriLix.JobsModule.DataflowBlocks;
using EvriLix.JobsModule.Helpers;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;

namespace EvriLix.JobsModule.Services.JobPools;

internal class DeleteJobPool : JobPool<DeleteJob>
{
    /// <summary>
    /// Entry block: turns single incoming jobs into DeleteJob arrays, using the two values passed
    /// to BatchBlockEx.
    /// </summary>
    private readonly IPropagatorBlock<DeleteJob, DeleteJob[]> _deletePipeline = BatchBlockEx.Create<DeleteJob>(100, JobConstants.JOB_AGGREGATE_THRESHOLD);
    private readonly ICloudStorageFileDeleteService _fileDeleteService;
    private readonly IJobsPersistorToFileTree _jobsPersistorToFileTree;
    private readonly IExceptionHandler<DeleteJobPool> _exceptionHandler;
    private readonly ILogger<DeleteJobPool> _logger;

    public DeleteJobPool(
        IJobsWriter jobsWriter,
        IJobsPersistorToFileTree jobsPersistorToFileTree,
        ICloudStorageFileDeleteService fileDeleteService,
        IFailureJobPool failureJobPool,
        IExceptionHandler<DeleteJobPool> exceptionHandler,
        ILogger<DeleteJobPool> logger,
        IPathHashConverter pathHashConverter)
        : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        _jobsPersistorToFileTree = jobsPersistorToFileTree;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _fileDeleteService = fileDeleteService;

        // One builder is reused for every block, so each chain sets both capacity and parallelism
        // before calling Create.
        DataflowBlockOptionsBuilder optionsBuilder = new();
        var finalizeBlock = new ActionBlock<DeleteJob>(FinalizeJob, optionsBuilder
            .WithCapacity(DataflowBlockOptions.Unbounded)
            .WithParallelism(1)
            .Create());
        var sortingBlock = new TransformBlock<DeleteJob[], DeleteJob[]>(SortJobs, optionsBuilder
            .WithCapacity(1)
            .WithParallelism(1)
            .Create());
        var modifyFileTreeBlock = new TransformManyBlock<DeleteJob[], DeleteJob>(ModifyFileTree, optionsBuilder
            .WithCapacity(1)
            .WithParallelism(1)
            .Create());
        // Regroups the single jobs that come out of the cloud-storage stage into arrays, because
        // the file-tree step takes whole batches.
        ITargetBlock<DeleteJob> aggregateResultBlock = BatchBlockEx.Create(modifyFileTreeBlock);
        // Up to 10 batches can wait here, and they run with unbounded parallelism, so several bulk
        // deletes can be in flight at once.
        var deleteFromCloudStorageBlock = new TransformManyBlock<DeleteJob[], DeleteJob>(DeleteFilesFromCloudStorage, optionsBuilder
            .WithCapacity(10)
            .WithParallelism(DataflowBlockOptions.Unbounded)
            .Create());

        _deletePipeline.LinkTo(sortingBlock, JobConstants.LINK_OPTIONS);
        sortingBlock.LinkTo(deleteFromCloudStorageBlock, JobConstants.LINK_OPTIONS);
        deleteFromCloudStorageBlock.LinkTo(aggregateResultBlock, JobConstants.LINK_OPTIONS);
        modifyFileTreeBlock.LinkTo(finalizeBlock, JobConstants.LINK_OPTIONS);
        // The finalize block ending in any way, faulted or not, is reported as critical. When it
        // ended without an exception, a new InvalidOperationException is passed so the handler
        // always gets one.
        finalizeBlock.Completion.ContinueWith(task =>
            _exceptionHandler.HandleAsCritical(task.Exception ?? new InvalidOperationException("No exception received"), "Data Flow pipeline completed"));
    }

    protected override ITargetBlock<DeleteJob> StartBlock => _deletePipeline;

    private DeleteJob[] SortJobs(DeleteJob[] deleteJobs)
    {
        try
        {
            // Files sort first (true before false), then longer paths before shorter ones; e.g.
            // folder "a", folder "a/b" and file "a/b/c.txt" come out as "a/b/c.txt", "a/b", "a".
            return [.. deleteJobs.OrderByDescending(j => j.IsFile).ThenByDescending(j => j.Path.Length)];
        }
        catch (Exception e)
        {
            // On a sort failure the whole batch is marked failed and passed on unsorted, so later
            // stages skip it but FinalizeJob still sees every job.
            _exceptionHandler.HandleAsError(e, "Failed to sort the jobs.");

            foreach (DeleteJob deleteJob in deleteJobs)
            {
                deleteJob.Failure = e;
            }

            return deleteJobs;
        }
    }

    private async IAsyncEnumerable<DeleteJob> ModifyFileTree(DeleteJob[] deleteJobs)
    {
        // Jobs already failed in sorting or in cloud deletion are kept out of the file-tree write.
        DeleteJob[] jobsToExecute = deleteJobs.Where(j => j.Failure is null).ToArray();

        await _jobsPersistorToFileTree.PersistJobs(jobsToExecute);

        // Counted after PersistJobs, so the figure reflects any Failure set on the jobs by then.
        int successfulJobsCount = deleteJobs.Count(j => j.Failure is null);
        _logger.LogDebug("{SuccessfulJobsCount} out of {TotalJobsCount} files were successfully removed from the file tree.", successfulJobsCount, deleteJobs.Length);

        // Every job is yielded, failed or not, so each one reaches the finalize block.
        foreach (DeleteJob job in deleteJobs)
        {
            yield return job;
        }
    }

    private async Task<IEnumerable<DeleteJob>> DeleteFilesFromCloudStorage(DeleteJob[] deleteJobs)
    {
        // Only file jobs with no earlier failure need a cloud storage delete; folder jobs and
        // failed jobs pass through untouched.
        DeleteJob[] successFileJobs = deleteJobs.Where(j => j is { IsFile: true, Failure: null }).ToArray();

        try
        {
            if (successFileJobs.Length > 0)
            {
                _logger.LogInformation("Deleting {FilesCount} files from CloudStorage.", successFileJobs.Length);
                // A single bulk call covers the whole batch, so one error fails every file in it.
                await _fileDeleteService.DeleteFiles([.. successFileJobs.Select(j => j.FileId)]);
            }
        }
        catch (Exception exception)
        {
            // Only the jobs in this call are marked failed; the rest of the batch keeps its
            // current state.
            foreach (DeleteJob job in successFileJobs)
            {
                job.Failure = exception;
            }

            _exceptionHandler.HandleAsWarning(exception, "Failed to delete files from the cloud storage.");
        }

        // The whole batch is returned, and TransformManyBlock emits its jobs one by one to the
        // regrouping block.
        return deleteJobs;
    }
}
