/*
 * Accepts new jobs into typed pools and tracks a running/stopped flag that decides whether
 * incoming jobs are queued, cancelled or dropped. The flag is a 64-bit counter read and written
 * with Interlocked, and any non-zero value counts as running. Start and Pause also switch the
 * application's paused sync state. Resume calls Start and then publishes a message that the retry
 * handler uses to restart failed jobs. A subscription made in the constructor keeps JobsCount
 * equal to the active-jobs count until the manager is disposed.
 */
using System.Threading;
using R3;

namespace EvriLix.JobsModule.Services;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;
using MediatR;

/// <summary>
/// Class responsible for enqueueing and expediting the processing of the jobs.
/// </summary>
internal class JobManager : IJobAdder, IJobManager, IAsyncDisposable
{
    private readonly IJobsReader _jobsReader;
    private readonly IJobPool<UploadJob> _uploadJobPool;
    private readonly IJobPool<RenameJob> _renameJobPool;
    private readonly IJobPool<DeleteJob> _deleteJobPool;
    private readonly IJobPool<DownloadJob> _downloadJobPool;
    private readonly IJobPool<RenameLockerJob> _renameLockerJobPool;
    private readonly IJobPool<CreateLockerJob> _createLockerJobPool;
    private readonly IJobPool<DeleteLockerJob> _deleteLockerJobPool;
    private readonly IMediator _mediator;
    private readonly IApplicationStateManager _appStateManager;
    private readonly IDisposable _subscription;
    private const long STOPPED = 0;
    /// <summary>
    /// Zero means stopped. Start increments rather than sets, so two Start calls give 2, but a
    /// single Pause still resets it to zero.
    /// </summary>
    private long _isRunning;

    public JobManager(IJobsReader jobsReader,
        IJobPool<UploadJob> uploadJobPool,
        IJobPool<RenameJob> renameJobPool,
        IJobPool<DeleteJob> deleteJobPool,
        IJobPool<DownloadJob> downloadJobPool,
        IJobPool<DeleteLockerJob> deleteLockerJobPool,
        IJobPool<CreateLockerJob> createLockerJobPool,
        IJobPool<RenameLockerJob> renameLockerJobPool,
        IApplicationStateManager appStateManager,
        IMediator mediator)
    {
        _deleteLockerJobPool = deleteLockerJobPool;
        _renameLockerJobPool = renameLockerJobPool;
        _createLockerJobPool = createLockerJobPool;
        _jobsReader = jobsReader;
        _uploadJobPool = uploadJobPool;
        _renameJobPool = renameJobPool;
        _deleteJobPool = deleteJobPool;
        _downloadJobPool = downloadJobPool;
        _appStateManager = appStateManager;
        _mediator = mediator;
        // JobsCount follows count changes of ActiveJobs from here on. The subscription is disposed
        // in DisposeAsync.
        _subscription = _jobsReader.ActiveJobs.ObserveCountChanged().Subscribe(OnRunningJobsChanged);
    }

    public int JobsCount { get; private set; }

    private void OnRunningJobsChanged(int runningJobsCount)
    {
        JobsCount = runningJobsCount;
    }

    public async Task AddBatch(UploadJob[] uploadJobs, RenameJob[] renameJobs, DeleteJob[] deleteJobs)
    {
        // While stopped, the jobs are cancelled one at a time instead of being queued, and none of
        // them reaches a pool.
        if (Interlocked.Read(ref _isRunning) == STOPPED)
        {
            foreach (var job in uploadJobs.Concat<Job>(renameJobs).Concat<Job>(deleteJobs))
            {
                await job.Cancel();
            }
            return;
        }
        // The three pools are filled concurrently, and the call finishes only when every AddRange
        // has completed.
        await Task.WhenAll
        (
            _uploadJobPool.AddRange(uploadJobs),
            _renameJobPool.AddRange(renameJobs),
            _deleteJobPool.AddRange(deleteJobs)
        );
    }

    public async Task AddLockerBatch(CreateLockerJob[] createLockerJobs, DeleteLockerJob[] deleteLockerJobs, RenameLockerJob[] renameLockerJobs)
    {
        // Locker jobs follow the same rule as AddBatch: while stopped they are cancelled in
        // sequence and not queued.
        if (Interlocked.Read(ref _isRunning) == STOPPED)
        {
            foreach (var job in createLockerJobs.Concat<Job>(deleteLockerJobs).Concat<Job>(renameLockerJobs))
            {
                await job.Cancel();
            }
            return;
        }
        await Task.WhenAll
        (
            _createLockerJobPool.AddRange(createLockerJobs),
            _deleteLockerJobPool.AddRange(deleteLockerJobs),
            _renameLockerJobPool.AddRange(renameLockerJobs)
        );
    }

    public async Task AddDownloadJobs(DownloadJob[] downloadJobs)
    {
        // Unlike the other batches, download jobs arriving while stopped are not cancelled, only
        // left out of the pool.
        if (Interlocked.Read(ref _isRunning) == STOPPED)
        {
            return;
        }
        await _downloadJobPool.AddRange(downloadJobs);
    }

    public async Task Start()
    {
        Interlocked.Increment(ref _isRunning);
        // Passing false clears the paused sync state that Pause sets with true.
        await _appStateManager.ChangeSyncState(SyncState.Paused, false);
    }

    public async Task Pause()
    {
        // Stopping first means jobs added while the pause runs are turned away.
        Interlocked.Exchange(ref _isRunning, STOPPED);
        await _appStateManager.ChangeSyncState(SyncState.Paused, true);
        // Only upload and download jobs in progress are paused; jobs in the other pools keep
        // running.
        await Task.WhenAll(_uploadJobPool.JobsInProgress.Values.Concat<Job>(_downloadJobPool.JobsInProgress.Values).Select(j => j.Pause()));
    }

    public async Task PauseAndWaitForJobsToFinish()
    {
        Interlocked.Exchange(ref _isRunning, STOPPED);
        await _appStateManager.ChangeSyncState(SyncState.Paused, true);
        await Task.WhenAll(_uploadJobPool.JobsInProgress.Values.Concat<Job>(_downloadJobPool.JobsInProgress.Values).Select(j => j.Pause()));
        // The true argument emits the current count on subscription, so the wait ends at once if
        // Jobs is already empty; otherwise it ends at the first count of zero.
        await _jobsReader.Jobs.ObserveCountChanged(true).Where(c => c == 0).FirstAsync();
    }

    public async Task Resume()
    {
        await Start();
        // Published after Start so that retried jobs find the manager running and are not turned
        // away.
        await _mediator.Publish(new RetryFailedJobsMessage());
    }

    public async ValueTask DisposeAsync()
    {
        _subscription.Dispose();
        // Only in-progress upload jobs are cancelled on disposal.
        await Task.WhenAll(_uploadJobPool.JobsInProgress.Values
            .Select(j => j.Cancel()));
    }
}
