/*
 * Runs rename jobs through a Dataflow pipeline: incoming jobs are grouped into arrays, each array
 * goes to the conflicting-rename service, its jobs are persisted to the file tree in a single
 * call, and the array is then split back into single jobs. Jobs that carry a Failure skip the
 * placeholder step and go straight to FinalizeJob, while the rest have their placeholder updated
 * first. The constructor wires every block, and StartBlock hands the batching block to the base
 * class as the entry point.
 */
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;

namespace EvriLix.JobsModule;

internal class RenameJobPool : JobPool<RenameJob> {
    private readonly IJobsPersistorToFileTree _jobsPersistorToFileTree;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly ILogger<RenameJobPool> _logger;
    private readonly IJobPlaceholderUpdater _jobPlaceholderUpdater;
    private readonly IConflictingRenameJobService _conflictingRenameJobService;

    /// <summary>
    /// Entry block of the pipeline: it collects posted jobs into arrays, sized by the two
    /// JobConstants values passed here, so that later stages work per batch.
    /// </summary>
    private readonly IPropagatorBlock<RenameJob, RenameJob[]> _renamePipeline = BatchBlockEx
       .Create<RenameJob>(JobConstants.JOB_BATCH_MAX_SIZE, JobConstants.JOB_AGGREGATE_THRESHOLD);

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
        IConflictingRenameJobService conflictingRenameJobService
    ) : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter) {
        _jobsPersistorToFileTree = jobsPersistorToFileTree;
        _logger = logger;
        _jobPlaceholderUpdater = jobPlaceholderUpdater;
        _fileTreeManager = fileTreeManager;
        _syncRootPathProvider = syncRootPathProvider;
        _conflictingRenameJobService = conflictingRenameJobService;

        DataflowBlockOptionsBuilder options = new DataflowBlockOptionsBuilder();

        ActionBlock<RenameJob> finalizeProgress = new ActionBlock<RenameJob>(FinalizeJob,
            options.WithCapacity(-1).WithParallelism(1).Create());

        TransformBlock<RenameJob[], RenameJob[]> deleteReplacedFiles = new TransformBlock<RenameJob[], RenameJob[]>(
            DeleteReplacedFiles, options.WithCapacity(1).Create());

        TransformManyBlock<RenameJob[], RenameJob> renameFiles = new TransformManyBlock<RenameJob[], RenameJob>(
            RenameFiles, options.WithCapacity(1).Create());

        TransformBlock<RenameJob, RenameJob> markInSync = new TransformBlock<RenameJob, RenameJob>(MarkInSync,
            options.WithCapacity(-1).WithParallelism(-1).Create());

        // Every job leaving renameFiles matches exactly one of the two Failure predicates below,
        // so no job is left unrouted in that block.
        _renamePipeline.LinkTo(deleteReplacedFiles, JobConstants.LINK_OPTIONS);
        deleteReplacedFiles.LinkTo(renameFiles, JobConstants.LINK_OPTIONS);
        renameFiles.LinkTo(markInSync, JobConstants.LINK_OPTIONS, j => j.Failure == null);
        renameFiles.LinkTo(finalizeProgress, JobConstants.LINK_OPTIONS, j => j.Failure != null);
        markInSync.LinkTo(finalizeProgress, JobConstants.LINK_OPTIONS);
        // Any completion of the last block, faulted or not, is reported as critical; if it ended
        // without an exception, an InvalidOperationException is made up so the handler still
        // receives one.
        finalizeProgress.Completion.ContinueWith(task =>
                exceptionHandler.HandleAsCritical(
                    (Exception)task.Exception ?? new InvalidOperationException("No exception received"),
                    "Data Flow pipeline completed"
                )
        );
    }

    /// <summary>
    /// Exposes the batching block as the target that the base class feeds jobs into.
    /// </summary>
    protected override ITargetBlock<RenameJob> StartBlock => _renamePipeline;

    /// <summary>
    /// Returns the same array it received, after the conflicting-rename service has processed the
    /// whole batch; the debug line lists every job's id and path.
    /// </summary>
    private async Task<RenameJob[]> DeleteReplacedFiles(RenameJob[] renameJobs) {
        _logger.LogDebug("{method} processing [{file}]",
            nameof(DeleteReplacedFiles), string.Join(", ", renameJobs.Select(x => $"id: {x.FileId}, path: `{x.Path}`")));
        await _conflictingRenameJobService.HandleConflictingRenameJobs(renameJobs);
        return renameJobs;
    }

    /// <summary>
    /// Failed jobs are yielded first, untouched; the others are persisted together and then
    /// yielded. For example, a batch of three with one failed job emits that job to
    /// finalizeProgress, makes one PersistJobs call for two jobs, then emits those two to
    /// markInSync.
    /// </summary>
    private async IAsyncEnumerable<RenameJob> RenameFiles(RenameJob[] renameJobs) {
        var (succeeded, failed) = renameJobs.Split(j => j.Failure == null);

        foreach (RenameJob renameJob in failed) {
            yield return renameJob;
        }

        _logger.LogInformation("Renaming {FilesCount} files.", succeeded.Length);

        await _jobsPersistorToFileTree.PersistJobs(succeeded);

        foreach (RenameJob renameJob in succeeded) {
            yield return renameJob;
        }
    }

    /// <summary>
    /// Runs per job after persistence and passes the job on unchanged to finalization.
    /// </summary>
    private RenameJob MarkInSync(RenameJob renameJob) {
        _logger.LogDebug("Marking in sync `{Path}`", renameJob.Path);
        _jobPlaceholderUpdater.UpdatePlaceholder(renameJob);
        return renameJob;
    }
}
