/*
 * Reports to the application state manager whether any jobs are active, keeping the sync state
 * Idle and passing an in-progress flag as the active-job count changes.
 */
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.JobsModule;

public sealed class JobCountWatcher : IDisposable
{
    private readonly IDisposable _subscription;

    public JobCountWatcher(IJobsReader jobsReader, IApplicationStateManager appStateManager,
        IExceptionHandler<JobCountWatcher> exceptionHandler)
    {
        _subscription = jobsReader.ActiveJobs.ObserveCountChanged()
            .Select(c => c > 0)
            .DistinctUntilChanged()
            .SelectAwait(async (inProgress, ct) =>
                 await appStateManager.ChangeSyncState(SyncState.Idle, inProgress))
            .SubscribeHandled(exceptionHandler);
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }
}
