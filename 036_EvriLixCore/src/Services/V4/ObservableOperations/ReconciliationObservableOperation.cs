/*
 * Sets the failure flag to whether any failed jobs exist, publishing only when that changes, for
 * example from zero failed jobs to one.
 */
using EvriLix.Shared.Contracts.JobsModule;
using ObservableCollections;
using R3;

namespace EvriLix.Core.Services.V4.ObservableOperations;

internal class ReconciliationObservableOperation : ObservableOperation
{
    public ReconciliationObservableOperation(IJobsReader jobsReader)
    {
        jobsReader.FailedJobs.ObserveCountChanged()
            .Select(x => x > 0)
            .DistinctUntilChanged()
            .Subscribe(FailureResultNotifier.AsObserver());
    }
}
