/*
 * Deletes files and folders in batches: jobs are grouped by a batching start block, then sorted,
 * and the file jobs among them are removed from cloud storage. The same jobs are then written to
 * the file tree and each one is handed to the base class's FinalizeJob. A job that fails at any
 * step keeps moving through the pipeline with its Failure set. Later steps skip failed jobs, but
 * every job still reaches FinalizeJob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

internal class DeleteJobPool : JobPool<DeleteJob>
{
    private readonly IJobsPersistorToFileTree _jobsPersistorToFileTree;
    private readonly IExceptionHandler<DeleteJobPool> _exceptionHandler;
    private readonly ICloudStorageFileDeleteService _fileDeleteService;
    private readonly ILogger<DeleteJobPool> _logger;

    /// <summary>
    /// Entry point that groups incoming jobs into arrays. The size limits come from
    /// JOB_BATCH_MAX_SIZE and JOB_AGGREGATE_THRESHOLD, and each array is one unit of work for every
    /// later step.
    /// </summary>
    private readonly IPropagatorBlock<DeleteJob, DeleteJob[]> _deletePipeline = BatchBlockEx.Create<DeleteJob>(JobConstants.JOB_BATCH_MAX_SIZE, JobConstants.JOB_AGGREGATE_THRESHOLD);

    public DeleteJobPool(
        IJobsWriter jobsWriter,
        IJobsPersistorToFileTree jobsPersistorToFileTree,
        ICloudStorageFileDeleteService fileDeleteService,
        IFailureJobPool failureJobPool,
        IExceptionHandler<DeleteJobPool> exceptionHandler,
        ILogger<DeleteJobPool> logger,
        IPathHashConverter pathHashConverter) : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        _jobsPersistorToFileTree = jobsPersistorToFileTree;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _fileDeleteService = fileDeleteService;

        var options = new DataflowBlockOptionsBuilder();

        var rootDeletionBlock = new ActionBlock<DeleteJob>(FinalizeJob, options.WithCapacity(-1).WithParallelism(1).Create());

        var sortJobsPipeline = new TransformBlock<DeleteJob[], DeleteJob[]>(SortJobs, options.WithCapacity(1).WithParallelism(1).Create());
        var fileTreeModificationPipeline = new TransformManyBlock<DeleteJob[], DeleteJob>(ModifyFileTree, options.WithCapacity(1).WithParallelism(1).Create());
        // Wraps the file-tree step in another BatchBlockEx block, so that jobs coming out of cloud
        // deletion one at a time are grouped into arrays again before they are persisted.
        var fileTreeModificationResponsesHandler = BatchBlockEx.Create(fileTreeModificationPipeline, -1);
        var cloudDeletionPipeline = new TransformManyBlock<DeleteJob[], DeleteJob>(DeleteFilesFromCloudStorage, options.WithCapacity(10).WithParallelism(-1).Create());

        // The links run from batch to sort to cloud deletion to re-batching. The file-tree step
        // then feeds FinalizeJob.
        _deletePipeline.LinkTo(sortJobsPipeline, JobConstants.LINK_OPTIONS);
        sortJobsPipeline.LinkTo(cloudDeletionPipeline, JobConstants.LINK_OPTIONS);
        cloudDeletionPipeline.LinkTo(fileTreeModificationResponsesHandler, JobConstants.LINK_OPTIONS);
        fileTreeModificationPipeline.LinkTo(rootDeletionBlock, JobConstants.LINK_OPTIONS);

        // This runs however the final block completes. A normal completion still gets reported as
        // critical, with a placeholder exception.
        rootDeletionBlock.Completion.ContinueWith(task => _exceptionHandler.HandleAsCritical((Exception)task.Exception ?? new InvalidOperationException("No exception received"), "Data Flow pipeline completed"));
    }

    protected override ITargetBlock<DeleteJob> StartBlock => _deletePipeline;

    /// <summary>
    /// Within one batch, files come before folders, and longer paths come before shorter ones. For
    /// files "/a/x", folder "/a/b" and folder "/a", the order is "/a/x", "/a/b", "/a". A child is
    /// therefore handled before its parent.
    /// </summary>
    private DeleteJob[] SortJobs(DeleteJob[] deleteJobs)
    {
        try
        {
            return deleteJobs.OrderByDescending(j => j.IsFile).ThenByDescending(j => j.Path.Length).ToArray();
        }
        catch (Exception ex)
        {
            // If sorting fails, every job in the batch is marked failed and returned in its
            // incoming order. Later steps will then skip the whole batch.
            _exceptionHandler.HandleAsError(ex, $"Failed to sort the jobs.", critical: true);
            foreach (var job in deleteJobs)
            {
                job.Failure = ex;
            }

            return deleteJobs;
        }
    }

    /// <summary>
    /// Only jobs without a Failure are persisted. Every job is still yielded, failed or not, so
    /// FinalizeJob sees each one.
    /// </summary>
    private async IAsyncEnumerable<DeleteJob> ModifyFileTree(DeleteJob[] deleteJobs)
    {
        await _jobsPersistorToFileTree.PersistJobs(deleteJobs.Where(j => j.Failure is null).ToArray());

        var successJobsCount = deleteJobs.Count(j => j.Failure is null);
        _logger.LogDebug("{SuccessfulJobsCount} out of {TotalJobsCount} files were successfully removed from the file tree.", successJobsCount, deleteJobs.Length);
        foreach (var job in deleteJobs)
        {
            yield return job;
        }
    }

    private async Task<IEnumerable<DeleteJob>> DeleteFilesFromCloudStorage(DeleteJob[] deleteJobs)
    {
        // Folder jobs and jobs that have already failed are left out here. They pass through
        // unchanged.
        var successFileJobs = deleteJobs.Where(j => j.IsFile && j.Failure is null).ToArray();
        try
        {
            // An empty selection skips the service call entirely.
            if (successFileJobs.Length > 0)
            {
                _logger.LogInformation("Deleting {FilesCount} files from CloudStorage.", successFileJobs.Length);
                await _fileDeleteService.DeleteFiles(successFileJobs.Select(j => j.FileId).ToArray());
            }
        }
        catch (Exception ex)
        {
            // One exception fails all file jobs of this call together, because they were sent in a
            // single DeleteFiles request. Folder jobs in the same batch are left untouched.
            foreach (var job in successFileJobs)
            {
                job.Failure = ex;
            }

            _exceptionHandler.HandleAsWarning(ex, $"Failed to delete files from the cloud storage.");
        }

        return deleteJobs;
    }
}
