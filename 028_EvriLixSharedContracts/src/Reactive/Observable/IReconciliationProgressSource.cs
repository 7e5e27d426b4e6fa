/*
 * Reports reconciliation progress as a stream of ReconciliationPeriod values through R3.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IReconciliationProgressSource
{
    R3.Observable<ReconciliationPeriod> ReconciliationProgressObservable { get; }
}
