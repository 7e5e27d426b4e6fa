/*
 * Runs locker creation for local directories as a Dataflow pipeline. Jobs enter a batching block
 * and are flattened back into single jobs. Each job's directory is then turned into a cloud
 * placeholder, its locker is created, and it is marked in sync. Jobs are then gathered into small
 * batches so one file tree reload covers several, and finally reach a single-threaded finalizer.
 * Each step catches its own exceptions and returns the job, setting Failure only where processing
 * must stop, so link predicates send failed jobs straight to the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using EvriLix.JobsModule.Constants;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.DataflowBlocks;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Helpers;

namespace EvriLix.JobsModule.Services.JobPools;

internal class CreateLockerJobPool : JobPool<CreateLockerJob>
{
    private readonly ILogger<CreateLockerJobPool> _logger;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILockerCreator _lockerCreator;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IExceptionHandler<CreateLockerJobPool> _exceptionHandler;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IFileTreeManager _fileTreeManager;
    
    /// <summary>
    /// Used both as the slice size in AddRange and as the batch size of the collect step, so one
    /// tree reload covers at most this many jobs per batch.
    /// </summary>
    private const int MAX_LOCKER_CREATE_JOBS = 10;

    /// <summary>
    /// Entry block of the pipeline; it groups incoming jobs into arrays that the extractor then
    /// emits one job at a time.
    /// </summary>
    private readonly IPropagatorBlock<CreateLockerJob, CreateLockerJob[]> _createLockerPipeline =
        BatchBlockEx.Create<CreateLockerJob>(
            100, 
            JobConstants.JOB_AGGREGATE_THRESHOLD);    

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
        _fileTreeManager = fileTreeManager;
        _fileOperationWrapper = fileOperationWrapper;
        _exceptionHandler = exceptionHandler;
        _cloudFilterApi = cloudFilterApi;
        _lockerCreator = lockerCreator;
        _logger = logger;
        _pathHashConverter = pathHashConverter;

        var options = new DataflowBlockOptionsBuilder();

        // A parallelism of 1 on the only finalizer means FinalizeJob and the unsuccessful-job
        // override never run concurrently within this pool.
        var finalizer = new ActionBlock<CreateLockerJob>(FinalizeJob, options.WithCapacity(DataflowBlockOptions.Unbounded).WithParallelism(1).Create());

        // Identity projection that flattens each array from the entry block; the capacity of 1
        // keeps further arrays waiting upstream.
        var extractor = new TransformManyBlock<CreateLockerJob[], CreateLockerJob>(x => x, options.WithCapacity(1).Create());
        
        // Locker creation has unbounded parallelism, so the capacity of 30 is what limits how many
        // jobs this block holds at once.
        var createLockerBlock = new TransformBlock<CreateLockerJob, CreateLockerJob>(
            CreateLocker,
            options.WithCapacity(30).WithParallelism(DataflowBlockOptions.Unbounded).Create());

        var reloadTreeBlock = new TransformManyBlock<CreateLockerJob[], CreateLockerJob>(ReloadTree, options.WithCapacity(1).WithParallelism(DataflowBlockOptions.Unbounded).Create());
        
        // Batches of up to MAX_LOCKER_CREATE_JOBS, with a one second time span, let one tree
        // reload serve several new lockers instead of one reload per job.
        var collectBlock = BatchBlockEx.Create<CreateLockerJob>(MAX_LOCKER_CREATE_JOBS, TimeSpan.FromSeconds(1));
        var createPlaceholderBlock = new TransformBlock<CreateLockerJob, CreateLockerJob>(CreatePlaceholder, options.WithCapacity(DataflowBlockOptions.Unbounded).WithParallelism(DataflowBlockOptions.Unbounded).Create());
        var updatePlaceholderBlock = new TransformBlock<CreateLockerJob, CreateLockerJob>(UpdatePlaceholder, options.WithCapacity(DataflowBlockOptions.Unbounded).WithParallelism(DataflowBlockOptions.Unbounded).Create());
        
        _createLockerPipeline.LinkTo(extractor, JobConstants.LINK_OPTIONS);
        extractor.LinkTo(createPlaceholderBlock, JobConstants.LINK_OPTIONS);
        // Each step that can set Failure gets two links with opposite predicates, so every job
        // matches exactly one target; a job matching none would stay at the head of the block's
        // output and stall the jobs behind it.
        createPlaceholderBlock.LinkTo(createLockerBlock, JobConstants.LINK_OPTIONS, job => job.Failure is null);
        createPlaceholderBlock.LinkTo(finalizer, JobConstants.LINK_OPTIONS, job => job.Failure is not null);
        createLockerBlock.LinkTo(updatePlaceholderBlock, JobConstants.LINK_OPTIONS, job => job.Failure is null);
        createLockerBlock.LinkTo(finalizer, JobConstants.LINK_OPTIONS, job => job.Failure is not null);
        // UpdatePlaceholder and ReloadTree never set Failure, so from here every job goes through
        // the reload to the finalizer.
        updatePlaceholderBlock.LinkTo(collectBlock, JobConstants.LINK_OPTIONS);
        collectBlock.LinkTo(reloadTreeBlock, JobConstants.LINK_OPTIONS);
        reloadTreeBlock.LinkTo(finalizer, JobConstants.LINK_OPTIONS);

        // Any completion of the finalizer is reported as critical; when the task carries no
        // exception, an InvalidOperationException is created so the handler still receives one.
        finalizer.Completion.ContinueWith(task =>
        {
            _exceptionHandler.HandleAsCritical(task.Exception ?? new InvalidOperationException("No exception received"), "Data Flow pipeline completed");
        });
    }
    
    protected override ITargetBlock<CreateLockerJob> StartBlock => _createLockerPipeline;

    public override async Task AddRange(CreateLockerJob[] jobs)
    {
        // Jobs are queued in slices of at most MAX_LOCKER_CREATE_JOBS; with 25 jobs, slices of
        // 10, 10 and 5 are added.
        for (var i = 0; i < jobs.Length; i += MAX_LOCKER_CREATE_JOBS)
        {
            await base.AddRange(jobs.Skip(i).Take(MAX_LOCKER_CREATE_JOBS).ToArray());
        }
    }

    private async Task<CreateLockerJob> CreateLocker(CreateLockerJob job)
    {
        try
        {
            _logger.LogInformation(
                "Creating locker `{Id}`, `{Path}`",
                job.LockerId, _pathHashConverter.GetHashedPath(job.Path)
            );

            await _lockerCreator.CreateLocker(job.LockerName, job.LockerId);
        }
        catch (Exception ex)
        {
            // The exception is reported and stored in Failure instead of being rethrown, so the
            // job is routed to the finalizer rather than faulting the block.
            _exceptionHandler.HandleAsError(ex, "Error when creating locker.");
            job.Failure = ex;
        }

        return job;
    }
    
    private async Task<IEnumerable<CreateLockerJob>> ReloadTree(CreateLockerJob[] jobs)
    {
        try
        {
            _logger.LogDebug("{JobPool}: reloading file tree", nameof(CreateLockerJobPool));
            
            await _fileTreeManager.LoadTree();

            return jobs;
        }
        catch (Exception e)
        {
            // A failed reload is only logged; the jobs are still returned so they reach the
            // finalizer regardless of the reload.
            _logger.LogWarning(e, "Failed to reload tree after creating lockers");
            return jobs;
        }        
    }

    private async Task<CreateLockerJob> CreatePlaceholder(CreateLockerJob job)
    {
        try
        {
            _logger.LogDebug("{method} processing {file}, `{path}`", nameof(CreatePlaceholder), job.FileId, job.Path);

            // A missing directory is treated as renamed and the job is cancelled; if that cancels
            // its token, the throw below is caught and stored as Failure, so no locker is created.
            if (!_fileOperationWrapper.DirectoryExists(job.Path))
            {
                _logger.LogWarning("Directory renamed before upload started, cancelling.");
                await job.Cancel();
            }

            job.CancellationToken.ThrowIfCancellationRequested();

            // The locker id is used as both Id and LockerId of the placeholder identity.
            var directoryIdentity = new FileIdentity
            {
                ModTime = job.ModTime,
                Id = job.LockerId,
                LockerId = job.LockerId,
            };

            // A directory that already carries the cloud tag is left as is, and the job still
            // continues to locker creation.
            if (!_cloudFilterApi.HasCloudTag(job.Path))
            {
                _cloudFilterApi.ConvertToPlaceholder(job.Path, directoryIdentity, false);
            }
            else
            {
                _logger.LogWarning("Directory for created locker already is a placeholder.");
            }
        }
        catch (Exception e)
        {
            job.Failure = e;
            _exceptionHandler.HandleAsError(e, "Failed to update placeholder on locker creation.");
        }

        return job;
    }

    private CreateLockerJob UpdatePlaceholder(CreateLockerJob job)
    {
        try
        {
            _logger.LogDebug("{method} processing {file}, `{path}`", nameof(UpdatePlaceholder), job.FileId, job.Path);

            // Unlike CreatePlaceholder, a missing directory here does not fail the job: the locker
            // already exists, so only the in-sync step is skipped.
            if (!_fileOperationWrapper.DirectoryExists(job.Path))
            {
                _logger.LogWarning("Could not find directory to set in sync after locker creation, it was most likely renamed.");
                return job;
            }

            _cloudFilterApi.SetInSyncState(job.Path, true);
        }
        catch (Exception e)
        {
            // Only a warning is raised and Failure stays null, so the job still continues to the
            // tree reload.
            _exceptionHandler.HandleAsWarning(e, "Failed to update placeholder after locker creation.");
        }

        return job;
    }

    protected override void FinalizeUnsuccessfulJob(CreateLockerJob job)
    {
        // The base finalization runs first; the code after it only changes the directory's sync
        // state.
        base.FinalizeUnsuccessfulJob(job);

        try
        {
            // Only a directory that still exists and carries the cloud tag is marked not in sync;
            // a directory without the tag is left untouched.
            if (_fileOperationWrapper.DirectoryExists(job.Path) && _cloudFilterApi.HasCloudTag(job.Path))
            {
                _logger.LogDebug("Setting job `{Path}` as not in-sync", job.Path);
                _cloudFilterApi.SetInSyncState(job.Path, false);
            }
        }
        catch (Exception e)
        {
            // Errors are reported as warnings only, so this extra step cannot throw out of
            // finalization.
            _exceptionHandler.HandleAsWarning(e, $"Failed to update new locker placeholder, path: {job.Path}");
        }
    }    
}
