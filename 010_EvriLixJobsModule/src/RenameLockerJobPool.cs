/*
 * Renames lockers and then repairs the local state around them, using one Dataflow pipeline per
 * pool. Each job is renamed on its own; a failure is stored on the job, and that job goes straight
 * to FinalizeJob. Jobs that succeed get their path turned into a placeholder or marked in-sync,
 * are gathered into arrays so that the file tree reloads once per array and not once per job, and
 * are then passed one by one to FinalizeJob. Only the rename step can mark a job as failed; errors
 * in the placeholder or reload steps are just logged.
 */
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class RenameLockerJobPool : JobPool<RenameLockerJob> {
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ILogger<RenameLockerJobPool> _logger;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IPropagatorBlock<RenameLockerJob, RenameLockerJob> _renamePipeline;

    private readonly ILockerRenameService _lockerRenameService;
    private readonly IExceptionHandler<RenameLockerJobPool> _exceptionHandler;
    private readonly IFileTreeManager _fileTreeManager;

    public RenameLockerJobPool(
        IJobsWriter jobsWriter,
        ILockerRenameService lockerRenameService,
        IFailureJobPool failureJobPool,
        ICloudFilterApi cloudFilterApi,
        IFileTreeManager fileTreeManager,
        ILogger<RenameLockerJobPool> logger,
        IPathHashConverter pathHashConverter,
        IExceptionHandler<RenameLockerJobPool> exceptionHandler
    ) : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter) {
        _fileTreeManager = fileTreeManager;
        _exceptionHandler = exceptionHandler;
        _lockerRenameService = lockerRenameService;
        _pathHashConverter = pathHashConverter;
        _cloudFilterApi = cloudFilterApi;
        _logger = logger;

        DataflowBlockOptionsBuilder options = new DataflowBlockOptionsBuilder();

        ActionBlock<RenameLockerJob> finalizeProgress = new ActionBlock<RenameLockerJob>(FinalizeJob,
            options.WithCapacity(-1).WithParallelism(1).Create());

        // Entry stage, set with a parallelism of 10, so several renames can be in progress at once
        // before routing by Failure.
        _renamePipeline = new TransformBlock<RenameLockerJob, RenameLockerJob>(RenameLocker,
            options.WithCapacity(-1).WithParallelism(10).Create());

        TransformBlock<RenameLockerJob, RenameLockerJob> updatePlaceholder
            = new TransformBlock<RenameLockerJob, RenameLockerJob>(UpdatePlaceholder,
                options.WithCapacity(-1).WithParallelism(-1).Create());

        // Groups jobs that have finished the placeholder step, using a batch size of 10 and a
        // one-second span, so that each tree reload covers a whole group.
        IPropagatorBlock<RenameLockerJob, RenameLockerJob[]> batchable =
            BatchBlockEx.Create<RenameLockerJob>(10, TimeSpan.FromSeconds(1));

        TransformManyBlock<RenameLockerJob[], RenameLockerJob> reloadTree = new TransformManyBlock<RenameLockerJob[], RenameLockerJob>(ReloadTree,
            options.WithCapacity(1).WithParallelism(-1).Create());

        // Failed renames bypass the placeholder and reload steps and go straight to finalization.
        _renamePipeline.LinkTo(updatePlaceholder, JobConstants.LINK_OPTIONS, j => j.Failure == null);
        _renamePipeline.LinkTo(finalizeProgress, JobConstants.LINK_OPTIONS, j => j.Failure != null);
        updatePlaceholder.LinkTo(batchable, JobConstants.LINK_OPTIONS);
        batchable.LinkTo(reloadTree, JobConstants.LINK_OPTIONS);
        reloadTree.LinkTo(finalizeProgress, JobConstants.LINK_OPTIONS);

        // Any completion of finalizeProgress is passed to the handler as critical, with a made-up
        // InvalidOperationException when the task holds none.
        finalizeProgress.Completion.ContinueWith(task =>
                exceptionHandler.HandleAsCritical(
                    (Exception)task.Exception ?? new InvalidOperationException("No exception received"),
                    "Data Flow pipeline completed"
                )
        );
    }

    protected override ITargetBlock<RenameLockerJob> StartBlock => _renamePipeline;

    /// <summary>
    /// Exceptions are caught rather than left to fault the block: the error is stored in Failure,
    /// which sends the job to finalizeProgress by the link predicates. Paths go into the logs
    /// hashed.
    /// </summary>
    private async Task<RenameLockerJob> RenameLocker(RenameLockerJob lockerRename) {
        try {
            _logger.LogInformation(
                "Renaming locker job for `{Id}`, new path -> `{Path}`",
                lockerRename.LockerId,
                _pathHashConverter.GetHashedPath(lockerRename.Path)
            );

            await _lockerRenameService.RenameLocker(lockerRename);
        }
        catch (Exception ex) {
            _exceptionHandler.HandleAsError(ex, $"Failed to rename locker, path: `{_pathHashConverter.GetHashedPath(lockerRename.Path)}`", true);
            lockerRename.Failure = ex;
        }

        return lockerRename;
    }

    private RenameLockerJob UpdatePlaceholder(RenameLockerJob renameJob) {
        try {
            // A path with no cloud tag is turned into a placeholder that carries the job's file id
            // and locker id; a path that already has one only has its in-sync state set.
            if (!_cloudFilterApi.HasCloudTag(renameJob.Path)) {
                _logger.LogDebug("Locker rename job `{Path}` doesn't have a placeholder, creating it.", renameJob.Path);

                FileIdentity identity = new FileIdentity() {
                    Id = renameJob.FileId,
                    LockerId = renameJob.LockerId
                };

                _cloudFilterApi.ConvertToPlaceholder(renameJob.Path, identity, true);

                return renameJob;
            }

            _logger.LogDebug("Locker rename job `{Path}` has a placeholder, setting in-sync.", renameJob.Path);
            _cloudFilterApi.SetInSyncState(renameJob.Path, true);
        }
        catch (Exception ex) {
            // A failure here is only logged and Failure stays unset, so the job still goes on to
            // the tree reload and is finalized as successful.
            _logger.LogWarning(ex, "Failed to change in-sync status for `{Path}`",
                _pathHashConverter.GetHashedPath(renameJob.Path));
        }

        return renameJob;
    }

    /// <summary>
    /// Reloads the tree once per batch; the array is returned whether or not the reload fails, and
    /// the TransformManyBlock splits it back into single jobs for finalization.
    /// </summary>
    private async Task<IEnumerable<RenameLockerJob>> ReloadTree(RenameLockerJob[] jobs) {
        try {
            _logger.LogDebug("{JobPool}: reloading file tree", nameof(RenameLockerJobPool));
            await _fileTreeManager.LoadTree();
            return jobs;
        }
        catch (Exception ex) {
            _logger.LogWarning(ex, "Failed to reload tree after renaming lockers");
            return jobs;
        }
    }
}
