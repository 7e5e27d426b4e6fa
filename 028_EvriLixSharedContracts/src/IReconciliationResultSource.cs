using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IReconciliationResultSource
{
    /// <summary>
    /// Emits the changes that have to be made on the journal to bring it to a desired state.
    /// </summary>
    Observable<FileOperationRequest[]> ReconciliationResultObservable { get; }
}
