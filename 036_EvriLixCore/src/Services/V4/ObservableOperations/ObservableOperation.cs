/*
 * Holds one failure flag, false at the start; subscribers get its latest value, and IsFailed reads
 * it.
 */
using R3;

namespace EvriLix.Core.Services.V4.ObservableOperations;

internal abstract class ObservableOperation
{
    protected readonly BehaviorSubject<bool> FailureResultNotifier = new(false);
    public Observable<bool> FailureObservable => FailureResultNotifier.AsObservable();
    public bool IsFailed => FailureResultNotifier.Value;
}
