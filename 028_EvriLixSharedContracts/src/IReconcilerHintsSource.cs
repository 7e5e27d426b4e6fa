/*
 * Exposes reconciler hints as a stream of arrays, one batch per emission.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IReconcilerHintsSource
{
    Observable<ReconcilerHint[]> HintsObservable { get; }
}
