/*
 * Acts as both job adder and job manager: download jobs are forwarded to the download job pool,
 * and JobsCount mirrors the active-job count through a subscription to its change notifications
 * that lasts from construction until disposal.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.JobsModule;

internal class MigrationJobManager : IJobAdder, IJobManager, IAsyncDisposable
{
    private readonly IJobPool<DownloadJob> _downloadJobPool;
    private readonly IDisposable _subscription;

    public MigrationJobManager(IJobsReader jobsReader, IJobPool<DownloadJob> downloadJobPool)
    {
        _downloadJobPool = downloadJobPool;
        _subscription = jobsReader.ActiveJobs
            .ObserveCountChanged()
            .Subscribe(OnRunningJobsChanged);
    }

    /// <summary>
    /// Set only by OnRunningJobsChanged, so it holds the last active-job count reported by the
    /// subscription.
    /// </summary>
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
        // No filtering happens here; the array is passed to the pool unchanged in a single
        // AddRange call.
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
