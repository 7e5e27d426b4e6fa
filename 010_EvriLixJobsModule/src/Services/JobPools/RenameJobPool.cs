/*
 * Runs rename jobs through a dataflow pipeline that starts at the block AddRange posts to. Posted
 * jobs are grouped into arrays, each array is handed to the conflicting-rename service, and the
 * jobs are then split by Failure. Jobs without a failure are persisted to the file tree in one
 * call per array, then have their placeholders updated. Every job ends in a single-threaded block
 * that calls FinalizeJob.
 */
using System.Collections.Immutable;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Constants;
using EvriLix.JobsModule.DataflowBlocks;
using EvriLix.JobsModule.Helpers;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Core.Extensions;

namespace EvriLix.JobsModule.Services.JobPools;

internal class RenameJobPool : JobPool<RenameJob>
{
    private readonly IJobsPersistorToFileTree _jobsPersistorToFileTree;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ILogger<RenameJobPool> _logger;
    private readonly IJobPlaceholderUpdater _jobPlaceholderUpdater;
    private readonly IConflictingRenameJobService _conflictingRenameJobService;
    /// <summary>
    /// This is the StartBlock; it turns single posted jobs into the arrays that the next two stages
    /// work on.
    /// </summary>
    private readonly IPropagatorBlock<RenameJob, RenameJob[]> _renamePipeline = BatchBlockEx.Create<RenameJob>(100, JobConstants.JOB_AGGREGATE_THRESHOLD);

    public RenameJobPool(
        IJobsWriter jobsWriter,
        IJobsPersistorToFileTree jobsPersistorToFileTree,
        IFailureJobPool failureJobPool,
        ILogger<RenameJobPool> logger,
        IExceptionHandler<RenameJobPool> exceptionHandler,
        IJobPlaceholderUpdater jobPlaceholderUpdater,
        IPathHashConverter pathHashConverter,
        IFileTreeManager fileTreeManager,
        ISyncRootPathProvider syncRootPathProvider,
        IConflictingRenameJobService conflictingRenameJobService)
        : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        _jobsPersistorToFileTree = jobsPersistorToFileTree;
        _logger = logger;
        _jobPlaceholderUpdater = jobPlaceholderUpdater;
        _fileTreeManager = fileTreeManager;
        _syncRootPathProvider = syncRootPathProvider;
        _conflictingRenameJobService = conflictingRenameJobService;

        var blockOptionsBuilder = new DataflowBlockOptionsBuilder();

        // Parallelism 1 makes FinalizeJob calls run one at a time, in the order jobs arrive.
        var doneBlock = new ActionBlock<RenameJob>(FinalizeJob,
            blockOptionsBuilder
                .WithCapacity(DataflowBlockOptions.Unbounded)
                .WithParallelism(1)
                .Create());

        // Capacity 1 lets only one batch wait here, so the batch block holds further batches until
        // this stage accepts them.
        var deleteReplacedFilesBlock = new TransformBlock<RenameJob[], RenameJob[]>(DeleteReplacedFiles,
            blockOptionsBuilder
                .WithCapacity(1)
                .Create());

        // Expands each array back into single jobs, so later stages and the done block see one job
        // at a time.
        var renameFilesBlock = new TransformManyBlock<RenameJob[], RenameJob>(RenameFiles,
            blockOptionsBuilder
                .WithCapacity(1)
                .Create());

        // Placeholder updates for different jobs may run at the same time, with no limit on
        // parallelism or queue size.
        var markInSyncBlock = new TransformBlock<RenameJob, RenameJob>(MarkInSync,
            blockOptionsBuilder
                .WithCapacity(DataflowBlockOptions.Unbounded)
                .WithParallelism(DataflowBlockOptions.Unbounded)
                .Create());

        _renamePipeline.LinkTo(deleteReplacedFilesBlock, JobConstants.LINK_OPTIONS);
        deleteReplacedFilesBlock.LinkTo(renameFilesBlock, JobConstants.LINK_OPTIONS);
        // These two predicates are exact opposites, so each job from renameFilesBlock matches
        // exactly one link and never stays stuck in its output buffer.
        renameFilesBlock.LinkTo(markInSyncBlock, JobConstants.LINK_OPTIONS, j => j.Failure == null);
        renameFilesBlock.LinkTo(doneBlock, JobConstants.LINK_OPTIONS, j => j.Failure != null);
        // No filter here: a job reaches the done block even if Failure was set during the
        // placeholder update, and FinalizeJob then takes its failure branch.
        markInSyncBlock.LinkTo(doneBlock, JobConstants.LINK_OPTIONS); // Link to done block

        // The done block never completes during normal work, so any completion, faulted or not, is
        // reported as critical; a placeholder exception is used when none is attached.
        _ = doneBlock.Completion.ContinueWith(task => exceptionHandler.HandleAsCritical(task.Exception ?? new InvalidOperationException("No exception received"), "Data Flow pipeline completed"));
    }

    protected override ITargetBlock<RenameJob> StartBlock => _renamePipeline;

    private async Task<RenameJob[]> DeleteReplacedFiles(RenameJob[] renameJobs)
    {
        _logger.LogDebug("{method} processing [{file}]",
            nameof(DeleteReplacedFiles),
            string.Join(", ", renameJobs.Select(x => $"id: {x.FileId}, path: `{x.Path}`")));

        // The service gets the whole array; this stage returns the same array it received.
        await _conflictingRenameJobService.HandleConflictingRenameJobs(renameJobs);

        return renameJobs;
    }

    /// <summary>
    /// Failed jobs are yielded before the persist call, so they go on to finalization without
    /// waiting for it.
    /// </summary>
    private async IAsyncEnumerable<RenameJob> RenameFiles(RenameJob[] renameJobs)
    {
        (RenameJob[] successfulJobs, RenameJob[] failedJobs) = renameJobs.Split(j => j.Failure == null);

        foreach (var failedJob in failedJobs)
        {
            yield return failedJob;
        }

        _logger.LogInformation("Renaming {FilesCount} files.", successfulJobs.Length);

        // One call persists the whole group of jobs without failures; they are yielded only after
        // it finishes.
        await _jobsPersistorToFileTree.PersistJobs(successfulJobs);

        foreach (var job in successfulJobs)
        {
            yield return job;
        }
    }

    private RenameJob MarkInSync(RenameJob renameJob)
    {
        _logger.LogDebug("Marking in sync `{Path}`", renameJob.Path);

        // Each job's placeholder is updated one job at a time, and the same job object is returned
        // to go on to finalization.
        _jobPlaceholderUpdater.UpdatePlaceholder(renameJob);

        return renameJob;
    }
}
