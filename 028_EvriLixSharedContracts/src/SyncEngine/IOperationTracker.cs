/*
 * Exposes observable collections of active, requested and waiting operations, with the requested
 * and waiting collections both holding QueuedOperationInfo. ClearFinished and ClearRequests let
 * callers empty parts of this tracking.
 */
using ObservableCollections;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.SyncEngine;

public interface IOperationTracker
{
    public IObservableCollection<BaseOperationInfo> ActiveOperations { get; }
    public IObservableCollection<QueuedOperationInfo> OperationsRequests { get; }
    public IObservableCollection<QueuedOperationInfo> WaitingOperations { get; }
    public void ClearFinished();
    public void ClearRequests();
}
