/*
 * Emits arrays of ReconcilerHint through one R3 observable named HintsObservable.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.V4;

public interface IReconcilerHintsSource
{
    R3.Observable<ReconcilerHint[]> HintsObservable { get; }
}
