/*
 * Exposes reconciliation progress as a stream of reconciliation period values.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IReconciliationProgressSource
{
    Observable<ReconciliationPeriod> ReconciliationProgressObservable { get; }
}
