using ObservableCollections;

using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;

namespace EvriLix.SyncEngine.Core.Operations;

// Each collection is capped to bound memory under heavy sync churn; pruning is silent.
internal class OperationTracker : IOperationTracker, IOperationDebugSink
{
    private const int Cap = 1000;

    // observable collections for UI
    private readonly ObservableRingBuffer<BaseOperationInfo> _active = [];
    private readonly ObservableRingBuffer<QueuedOperationInfo> _requested = [];
    private readonly ObservableList<QueuedOperationInfo> _waiting = [];

    public IObservableCollection<BaseOperationInfo> ActiveOperations => _active;
    public IObservableCollection<QueuedOperationInfo> OperationsRequests => _requested;
    public IObservableCollection<QueuedOperationInfo> WaitingOperations => _waiting;

    // The same record stays in _waiting (until it becomes active) and is also added to
    // _requested (request log). Pruning waiting at Cap is best-effort.
    public void RecordRequested(QueuedOperationInfo request)
    {
        // Appending before pruning means an overflow drops the oldest waiting entries, possibly
        // the one just added never, since removal starts at index 0.
        _waiting.Add(request);
        while (_waiting.Count > Cap)
        {
            _waiting.RemoveAt(0);
        }

        _requested.AddLast(request);
        // One add can exceed Cap by at most one, so a single RemoveFirst keeps the log at 1000.
        if (_requested.Count > Cap)
        {
            _requested.RemoveFirst();
        }
    }

    public void RecordStarted(QueuedOperationInfo request, BaseOperationInfo operation)
    {
        // Remove has no effect if the request was already pruned or cleared, yet the operation is
        // still recorded as active.
        _waiting.Remove(request);
        _active.AddLast(operation);
        // Pruning drops the oldest operation regardless of status, so a still-running one can
        // vanish from the list.
        if (_active.Count > Cap)
        {
            _active.RemoveFirst();
        }
    }

    public void ClearWaiting() => _waiting.Clear();

    // Remove operations in a finished state (Completed/Failed/Cancelled) by rebuilding the
    // ring buffer from the survivors while holding its lock.
    public void ClearFinished()
    {
        // Filtering and rebuilding under SyncRoot keeps a concurrent add from being lost between
        // the snapshot and Clear.
        lock (_active.SyncRoot)
        {
            // Keep only unfinished operations.
            BaseOperationInfo[] live = [.. _active.Where(static op => op.CurrentStatus is not (OperationStatus.Completed
                                                         or OperationStatus.Failed
                                                         or OperationStatus.Cancelled))];
            _active.Clear();
            _active.AddLastRange(live);
        }
    }

    public void ClearRequests() => _requested.Clear();
}
