/*
 * Forwards download jobs to a download job pool and copies the count of running jobs from the
 * reader's active view into JobsCount. The subscription is made in the constructor and ended by
 * DisposeAsync.
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.JobsModule.Services.Migration;

internal class MigrationJobManager : IJobAdder, IJobManager, IAsyncDisposable
{
    private readonly IJobPool<DownloadJob> _downloadJobPool;
    private readonly IDisposable _subscription;

    public MigrationJobManager(IJobsReader jobsReader,
        IJobPool<DownloadJob> downloadJobPool)
    {
        _downloadJobPool = downloadJobPool;
        // ObserveCountChanged emits the active view's new count on each change, so JobsCount
        // follows the number of Running jobs without polling.
        _subscription = jobsReader.ActiveJobs.ObserveCountChanged().Subscribe(OnRunningJobsChanged);
    }

    public int JobsCount { get; private set; }

    private void OnRunningJobsChanged(int runningJobsCount)
    {
        JobsCount = runningJobsCount;
    }
    
    public async Task AddBatch(UploadJob[] uploadJobs, RenameJob[] renameJobs, DeleteJob[] deleteJobs)
    {
    }

    public async Task AddLockerBatch(CreateLockerJob[] createLockerJobs, DeleteLockerJob[] deleteLockerJobs, RenameLockerJob[] renameLockerJobs)
    {
    }

    public async Task AddDownloadJobs(DownloadJob[] downloadJobs)
    {
        // The whole array goes to the pool in a single AddRange call.
        await _downloadJobPool.AddRange(downloadJobs);
    }

    public async Task Start()
    {
    }

    public async Task Pause()
    {
    }

    public async Task PauseAndWaitForJobsToFinish()
    {
    }

    public async Task Resume()
    {
    }

    public async ValueTask DisposeAsync()
    {
        _subscription.Dispose();
    }
}
