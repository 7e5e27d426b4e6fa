/*
 * Tracker and debug sink that accept every call and keep no record. Its methods return at once and
 * discard their arguments. Its three observable collections start empty and are never filled.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using System.Collections.Concurrent;
using ObservableCollections;
using EvriLix.Shared.Data.Models.Sharing;
using EvriLix.SyncEngine.Contracts;
using System.Diagnostics.CodeAnalysis;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Operations;
using IOperationTracker = EvriLix.Shared.Contracts.SyncEngine.IOperationTracker;

namespace EvriLix.SyncEngine.Stubs;

#pragma warning disable 67, 8618, 8603, 1998, 8625, 8762
internal class StubOperationTracker : IOperationTracker, IOperationDebugSink
{
    /// <summary>
    /// Clear and record calls do nothing, so nothing ever reaches the collections below.
    /// </summary>
    public void ClearFinished() { }
    public void ClearRequests() { }
    public void RecordRequested(QueuedOperationInfo request) { }
    public void RecordStarted(QueuedOperationInfo request, BaseOperationInfo operation) { }

    /// <summary>
    /// Each list is created once per tracker instance and returned on every read.
    /// </summary>
    public IObservableCollection<BaseOperationInfo> ActiveOperations { get; } = new ObservableList<BaseOperationInfo>();
    public IObservableCollection<QueuedOperationInfo> OperationsRequests { get; } = new ObservableList<QueuedOperationInfo>();
    public IObservableCollection<QueuedOperationInfo> WaitingOperations { get; } = new ObservableList<QueuedOperationInfo>();

    /// <summary>
    /// Clearing waiting operations is also a no-op, like the other clear methods.
    /// </summary>
    public void ClearWaiting() { }

}
