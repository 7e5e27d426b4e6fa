/*
 * Emits each reconciliation result as an array of FileOperationRequest values.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IReconciliationResultSource
{
    R3.Observable<FileOperationRequest[]> ReconciliationResultObservable { get; }
}
