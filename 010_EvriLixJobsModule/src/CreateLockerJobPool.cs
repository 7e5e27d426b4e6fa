/*
 * Runs each locker-creation job through a TPL Dataflow pipeline. Jobs are batched, then split back
 * into single jobs. The local directory is turned into a cloud placeholder, the locker is created
 * remotely, and the placeholder is marked in sync. The file tree is then reloaded once per group
 * before each job is finalized. A job that gets a Failure in the placeholder or locker step jumps
 * straight to the single-threaded final dispatcher and skips the later steps. Steps report failure
 * by setting job.Failure rather than throwing, because the link predicates route on that field.
 */
namespace EvriLix.JobsModule;

using System.IO;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

internal class CreateLockerJobPool : JobPool<CreateLockerJob>
{
    /// <summary>
    /// Largest number of jobs grouped for one file tree reload; used by reloadTreeBlock.
    /// </summary>
    private const int MAX_LOCKER_CREATE_JOBS = 10;

    private readonly ILogger<CreateLockerJobPool> _logger;

    private readonly IPathHashConverter _pathHashConverter;

    private readonly ILockerCreator _lockerCreator;

    private readonly ICloudFilterApi _cloudFilterApi;

    private readonly IExceptionHandler<CreateLockerJobPool> _exceptionHandler;

    private readonly IFileOperationWrapper _fileOperationWrapper;

    private readonly IFileTreeManager _fileTreeManager;

    /// <summary>
    /// Entry block, exposed as StartBlock, that collects incoming jobs into arrays using the shared
    /// job batch size and threshold; splitJobs flattens them again.
    /// </summary>
    private readonly IPropagatorBlock<CreateLockerJob, CreateLockerJob[]> _createLockerPipeline =
        BatchBlockEx.Create<CreateLockerJob>(JobConstants.JOB_BATCH_MAX_SIZE, JobConstants.JOB_AGGREGATE_THRESHOLD);

    public CreateLockerJobPool(
        IFailureJobPool failureJobPool,
        ILockerCreator lockerCreator,
        IExceptionHandler<CreateLockerJobPool> exceptionHandler,
        IFileOperationWrapper fileOperationWrapper,
        IFileTreeManager fileTreeManager,
        ICloudFilterApi cloudFilterApi,
        ILogger<CreateLockerJobPool> logger,
        IJobsWriter jobsWriter,
        IPathHashConverter pathHashConverter)
        : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        this._fileTreeManager = fileTreeManager;
        this._fileOperationWrapper = fileOperationWrapper;
        this._exceptionHandler = exceptionHandler;
        this._cloudFilterApi = cloudFilterApi;
        this._lockerCreator = lockerCreator;
        this._logger = logger;
        this._pathHashConverter = pathHashConverter;

        // Runs FinalizeJob with parallelism 1, so jobs are finalized one at a time, and with
        // unbounded capacity so upstream blocks can always hand jobs over.
        ActionBlock<CreateLockerJob> finalDispatcher = new(
            this.FinalizeJob,
            new DataflowBlockOptionsBuilder().WithCapacity(DataflowBlockOptions.Unbounded).WithParallelism(1).Create());

        // Split array, sent by batch.
        TransformManyBlock<CreateLockerJob[], CreateLockerJob> splitJobs = new(
            x => x,
            new DataflowBlockOptionsBuilder().WithCapacity(1).Create());

        // Capacity 30 limits how many jobs can be buffered for remote locker creation; once it is
        // full, createPlaceholder holds its output until room frees up. Parallelism is unbounded.
        TransformBlock<CreateLockerJob, CreateLockerJob> createLocker = new(
            this.CreateLocker,
            new DataflowBlockOptionsBuilder().WithCapacity(30).WithParallelism(DataflowBlockOptions.Unbounded).Create());

        // Reload tree
        TransformManyBlock<CreateLockerJob[], CreateLockerJob> reloadTree = new(
            this.ReloadTree,
            new DataflowBlockOptionsBuilder().WithCapacity(1).WithParallelism(DataflowBlockOptions.Unbounded).Create());

        // Groups finished jobs so one LoadTree call serves up to MAX_LOCKER_CREATE_JOBS of them,
        // with a one-second time span passed alongside; for example, 25 jobs need at least three
        // reloads instead of 25.
        IPropagatorBlock<CreateLockerJob, CreateLockerJob[]> reloadTreeBlock =
            BatchBlockEx.Create<CreateLockerJob>(MAX_LOCKER_CREATE_JOBS, TimeSpan.FromSeconds(1));

        TransformBlock<CreateLockerJob, CreateLockerJob> createPlaceholder = new(
           this.CreatePlaceholder,
           new DataflowBlockOptionsBuilder().WithCapacity(DataflowBlockOptions.Unbounded).WithParallelism(DataflowBlockOptions.Unbounded).Create());

        TransformBlock<CreateLockerJob, CreateLockerJob> updatePlaceholder = new(
            this.UpdatePlaceholder,
            new DataflowBlockOptionsBuilder().WithCapacity(DataflowBlockOptions.Unbounded).WithParallelism(DataflowBlockOptions.Unbounded).Create());

        this._createLockerPipeline.LinkTo(splitJobs, JobConstants.LINK_OPTIONS);
        splitJobs.LinkTo(createPlaceholder, JobConstants.LINK_OPTIONS);
        // Routing depends on job.Failure: only jobs without one move on and the rest go straight
        // to finalization, so a failed placeholder conversion never creates a remote locker.
        createPlaceholder.LinkTo(createLocker, JobConstants.LINK_OPTIONS, job => job.Failure == null);
        createPlaceholder.LinkTo(finalDispatcher, JobConstants.LINK_OPTIONS, job => job.Failure != null);
        createLocker.LinkTo(updatePlaceholder, JobConstants.LINK_OPTIONS, job => job.Failure == null);
        createLocker.LinkTo(finalDispatcher, JobConstants.LINK_OPTIONS, job => job.Failure != null);
        // No predicate here because UpdatePlaceholder never sets Failure, so every job reaching it
        // goes on to the tree reload.
        updatePlaceholder.LinkTo(reloadTreeBlock, JobConstants.LINK_OPTIONS);
        reloadTreeBlock.LinkTo(reloadTree, JobConstants.LINK_OPTIONS);
        reloadTree.LinkTo(finalDispatcher, JobConstants.LINK_OPTIONS);

        // Any completion of the final block, with or without an exception, is reported as
        // critical; when it ends without one, an InvalidOperationException is passed instead.
        finalDispatcher.Completion.ContinueWith(
            task =>
                this._exceptionHandler.HandleAsCritical(
                    (Exception)task.Exception ?? new InvalidOperationException("No exception received"),
                    "Data Flow pipeline completed"));
    }

    protected override ITargetBlock<CreateLockerJob> StartBlock => this._createLockerPipeline;

    public override Task AddRange(CreateLockerJob[] jobs)
    {
        // Every job of a call is passed on to the pipeline.
        return base.AddRange(jobs);
    }

    /// <summary>
    /// Creates the remote locker from the job's name and id; an exception is shown to the user and
    /// stored in Failure, which sends the job to finalization instead of updatePlaceholder.
    /// </summary>
    private async Task<CreateLockerJob> CreateLocker(CreateLockerJob job)
    {
        try
        {
            this._logger.LogInformation(
                    "Creating locker `{Id}`, `{Path}`",
                    job.LockerId,
                    this._pathHashConverter.GetHashedPath(job.Path));
            await this._lockerCreator.CreateLocker(job.LockerName, job.LockerId);
        }
        catch (Exception exception)
        {
            this._exceptionHandler.HandleAsError(
                exception, "Error when creating locker.", showMessage: true);
            job.Failure = exception;
        }

        return job;
    }

    /// <summary>
    /// Reloads the file tree once for the whole batch and returns the jobs unchanged either way; a
    /// failed reload is only logged and never marks jobs as failed.
    /// </summary>
    private async Task<IEnumerable<CreateLockerJob>> ReloadTree(CreateLockerJob[] jobs)
    {
        try
        {
            this._logger.LogDebug("{JobPool}: reloading file tree", nameof(CreateLockerJobPool));
            await this._fileTreeManager.LoadTree();
            return jobs;
        }
        catch (Exception ex)
        {
            this._logger.LogWarning(ex, "Failed to reload tree after creating lockers");
            return jobs;
        }
    }

    /// <summary>
    /// Turns the local locker directory into a placeholder before the remote locker exists; any
    /// exception, including cancellation, becomes the job's Failure.
    /// </summary>
    private async Task<CreateLockerJob> CreatePlaceholder(CreateLockerJob job)
    {
        try
        {
            this._logger.LogDebug(
                "{method} processing {file}, `{path}`",
                nameof(this.CreatePlaceholder),
                job.FileId,
                job.Path);

            if (!this._fileOperationWrapper.DirectoryExists(job.Path))
            {
                this._logger.LogWarning("Directory renamed before upload started, cancelling.");
                await job.Cancel();
            }

            // A requested cancellation throws here and is caught below, so a cancelled job ends
            // with a Failure and skips locker creation.
            job.CancellationToken.ThrowIfCancellationRequested();

            // The locker id fills both Id and LockerId, so the directory placeholder identifies
            // the locker itself.
            FileIdentity fileIdentity = new()
            {
                ModTime = job.ModTime,
                Id = job.LockerId,
                LockerId = job.LockerId,
            };

            // A directory that already has a cloud tag is left as is with a warning rather than
            // converted again, and the job still proceeds.
            if (!this._cloudFilterApi.HasCloudTag(job.Path))
            {
                this._cloudFilterApi.ConvertToPlaceholder(job.Path, fileIdentity, false);
            }
            else
            {
                this._logger.LogWarning("Directory for created locker already is a placeholder.");
            }
        }
        catch (Exception ex)
        {
            job.Failure = ex;
            this._exceptionHandler.HandleAsError(ex, "Failed to update placeholder on locker creation.", showMessage: true);
        }

        return job;
    }

    /// <summary>
    /// Marks the directory in sync after the locker is created. A missing directory or an exception
    /// is only logged, and the job is returned without a Failure so it still reaches the tree
    /// reload.
    /// </summary>
    private CreateLockerJob UpdatePlaceholder(CreateLockerJob job)
    {
        try
        {
            this._logger.LogDebug(
                "{method} processing {file}, `{path}`",
                nameof(this.UpdatePlaceholder),
                job.FileId,
                job.Path);

            if (!this._fileOperationWrapper.DirectoryExists(job.Path))
            {
                this._logger.LogWarning("Could not find directory to set in sync after locker creation, it was most likely renamed.");
                return job;
            }

            this._cloudFilterApi.SetInSyncState(job.Path, true);
        }
        catch (Exception ex)
        {
            this._exceptionHandler.HandleAsWarning(ex, "Failed to update placeholder after locker creation.");
        }

        return job;
    }

    /// <summary>
    /// Runs the base finalization first, then marks the directory not in sync if it still exists
    /// and is a placeholder; errors in this step are only reported as warnings.
    /// </summary>
    protected override void FinalizeUnsuccessfulJob(CreateLockerJob job)
    {
        base.FinalizeUnsuccessfulJob(job);

        // Set not in-sync for locker directory
        try
        {
            if (!this._fileOperationWrapper.DirectoryExists(job.Path))
            {
                return;
            }

            // Directories that were never converted have no cloud tag and are left untouched, for
            // example when the failure came before ConvertToPlaceholder.
            if (this._cloudFilterApi.HasCloudTag(job.Path))
            {
                this._logger.LogDebug("Setting job `{Path}` as not in-sync", job.Path);
                this._cloudFilterApi.SetInSyncState(job.Path, false);
            }
        }
        catch (Exception exception)
        {
            this._exceptionHandler.HandleAsWarning(exception, "Failed to update new locker placeholder, path: " + job.Path);
        }
    }
}
