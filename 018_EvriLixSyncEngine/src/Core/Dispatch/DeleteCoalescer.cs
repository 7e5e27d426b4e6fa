/*
 * Collects node deletes for a short quiet period and then sends them as one batch. Each Enqueue
 * adds an entry to a shared buffer, restarts a one-shot timer and returns a task shared by every
 * caller in the current batch. When the timer fires, FlushAsync waits on the sync barrier, takes
 * and clears the buffer under the lock, and drops paths that sit under another pending path. It
 * then issues one DeleteNodeInput request per remaining entry and completes the batch task.
 * Dispose sends whatever is still buffered, without folding or the barrier.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Operations.Remote;

namespace EvriLix.SyncEngine.Core.Dispatch;

internal sealed class DeleteCoalescer : IDisposable
{
    internal sealed record PendingDelete(
        NodeReference Reference,
        Guid NodeId,
        string Path,
        FileId? FileId = null);
    /// <summary>
    /// Every new Enqueue restarts this window, so a flush happens one second after the last
    /// enqueue, not the first.
    /// </summary>
    private static readonly TimeSpan DebounceWindow = TimeSpan.FromSeconds(1);

    private readonly IOperationRequestor _requestor;
    private readonly Shared.Contracts.SyncEngine.ISyncBarrier _syncBarrier;
    private readonly ILogger<DeleteCoalescer> _logger;

    private readonly Lock _lock = new();
    private readonly List<PendingDelete> _buffer = [];
    /// <summary>
    /// Shared by all callers of one batch; it is null between flushes and is cleared together with
    /// the buffer.
    /// </summary>
    private TaskCompletionSource? _flushTcs;
    private System.Threading.Timer? _timer;
    private bool _disposed;

    public DeleteCoalescer(
        IOperationRequestor requestor,
        Shared.Contracts.SyncEngine.ISyncBarrier syncBarrier,
        ILogger<DeleteCoalescer> logger)
    {
        _requestor = requestor;
        _syncBarrier = syncBarrier;
        _logger = logger;
    }

    public Task Enqueue(NodeReference reference, Guid nodeId, string path, FileId? fileId = null)
    {
        using (_lock.EnterScope())
        {
            if (_disposed)
                return Task.CompletedTask;

            // A duplicate NodeId leaves the buffer and the timer unchanged and hands back the
            // pending batch's task.
            if (_buffer.Any(d => d.NodeId == nodeId))
            {
                _logger.LogDebug("Delete for node {NodeId} already pending, skipping duplicate", nodeId);
                return _flushTcs?.Task ?? Task.CompletedTask;
            }

            _buffer.Add(new PendingDelete(reference, nodeId, path, fileId));

            _timer?.Dispose();
            // The period is InfiniteTimeSpan, so the timer fires once.
            _timer = new System.Threading.Timer(_ => _ = FlushAsync(), null, DebounceWindow, System.Threading.Timeout.InfiniteTimeSpan);

            // RunContinuationsAsynchronously keeps awaiting callers' continuations from running
            // inline inside TrySetResult on the flushing thread.
            _flushTcs ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            return _flushTcs.Task;
        }
    }

    private async Task FlushAsync()
    {
        // The barrier is awaited before the snapshot, so enqueues that arrive during the wait join
        // this batch.
        await _syncBarrier.CheckAsync(Shared.Contracts.SyncEngine.SyncBarrierPoint.DispatcherDispatch).ConfigureAwait(false);

        List<PendingDelete> items;
        TaskCompletionSource? flushTcs;

        using (_lock.EnterScope())
        {
            items = [.. _buffer];
            _buffer.Clear();
            _timer?.Dispose();
            _timer = null;
            flushTcs = _flushTcs;
            _flushTcs = null;
        }

        // An earlier flush or Dispose may already have drained the buffer, but the batch task is
        // still completed.
        if (items.Count == 0)
        {
            flushTcs?.TrySetResult();
            return;
        }

        var folded = FoldChildPaths(items);
        var foldedCount = items.Count - folded.Count;

        _logger.LogInformation(
            "DeleteCoalescer flushing {Count} deletes ({Folded} folded)",
            folded.Count, foldedCount);

        foreach (var item in folded)
        {
            _logger.LogDebug("DeleteCoalescer dispatching delete for node {NodeId}", item.NodeId);
            _requestor.RequestSpecificOperation(new DeleteNodeInput
            {
                NodeReferenceToDelete = item.Reference,
                NodeId = item.NodeId,
                Path = item.Path,
                FileId = item.FileId
            });
        }

        // Completes once every request has been passed to the requestor.
        flushTcs?.TrySetResult();
    }

    /// <summary>
    /// Sorting by path length puts parents before children, and the trailing separator stops
    /// "/a/bc" from matching "/a/b". For example, "/a/b", "/a" and "/ab" give "/a" and "/ab".
    /// Matching ignores case, and a list of zero or one items is returned as the same instance.
    /// </summary>
    internal static List<PendingDelete> FoldChildPaths(List<PendingDelete> items)
    {
        if (items.Count <= 1)
            return items;

        var ordered = items.OrderBy(i => i.Path.Length).ToList();
        var result = new List<PendingDelete>();

        foreach (var item in ordered)
        {
            var isChildOfExisting = false;
            foreach (var existing in result)
            {
                if (item.Path.StartsWith(existing.Path + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    isChildOfExisting = true;
                    break;
                }
            }

            if (!isChildOfExisting)
                result.Add(item);
        }

        return result;
    }

    public void Dispose()
    {
        List<PendingDelete> items;
        TaskCompletionSource? flushTcs;

        using (_lock.EnterScope())
        {
            // Set under the lock so any later Enqueue returns a completed task instead of
            // buffering.
            _disposed = true;
            _timer?.Dispose();
            _timer = null;
            items = [.. _buffer];
            _buffer.Clear();
            flushTcs = _flushTcs;
            _flushTcs = null;
        }

        if (items.Count > 0)
        {
            _logger.LogInformation(
                "DeleteCoalescer disposing with {Count} remaining deletes",
                items.Count);

            foreach (var item in items)
            {
                _logger.LogDebug("DeleteCoalescer (dispose) dispatching delete for node {NodeId}", item.NodeId);
                _requestor.RequestSpecificOperation(new DeleteNodeInput
                {
                    NodeReferenceToDelete = item.Reference,
                    NodeId = item.NodeId,
                    Path = item.Path,
                    FileId = item.FileId
                });
            }
        }

        flushTcs?.TrySetResult();
    }
}
