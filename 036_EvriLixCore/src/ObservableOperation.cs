/*
 * Models operations whose failure flag lives in a subject that starts at false and exposes both a
 * stream and the current value. The init-chain variant sets the flag from each finished-init
 * message, marking failure when the message is unsuccessful. The reconciliation variant derives
 * the flag from the count of failed jobs.
 */
using MediatR;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Core;

internal class InitChainObservableOperation : ObservableOperation, INotificationHandler<InitChainFinishedMessage>
{
    public Task Handle(InitChainFinishedMessage notification, CancellationToken cancellationToken)
    {
        FailureResultNotifier.OnNext(!notification.IsSuccessful);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Reports a failure while the job list holds any failed jobs.
/// </summary>
internal class ReconciliationObservableOperation : ObservableOperation
{
    public ReconciliationObservableOperation(IJobsReader jobsReader)
    {
        // DistinctUntilChanged means a change from 2 to 3 failed jobs emits nothing, so only
        // changes between zero and a positive count flip the flag.
        jobsReader.FailedJobs
                                  .ObserveCountChanged()
                                  .Select(x => x > 0)
                                  .DistinctUntilChanged()
                                  .Subscribe(FailureResultNotifier.AsObserver());
    }
}

internal abstract class ObservableOperation
{
    public Observable<bool> FailureObservable => FailureResultNotifier.AsObservable();

    public bool IsFailed => FailureResultNotifier.Value;

    protected readonly BehaviorSubject<bool> FailureResultNotifier = new(false);
}
