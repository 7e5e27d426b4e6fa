/*
 * Tracks active, requested and waiting operations in observable collections, clears finished ones
 * or requests, and reads dispatcher knobs.
 */
using EvriLix.Shared.Data;
using ObservableCollections;

namespace EvriLix.Shared.Contracts;

public interface IOperationTracker
{
    IObservableCollection<BaseOperationInfo> ActiveOperations { get; }

    IObservableCollection<QueuedOperationInfo> OperationsRequests { get; }

    IObservableCollection<QueuedOperationInfo> WaitingOperations { get; }

    void ClearFinished();

    void ClearRequests();

    DispatcherKnobs ReadDispatcherKnobs();
}
