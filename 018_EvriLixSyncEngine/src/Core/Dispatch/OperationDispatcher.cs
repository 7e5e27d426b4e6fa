using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Models;
using EvriLix.SyncEngine.Operations;
using EvriLix.SyncEngine.Operations.Local;
using EvriLix.SyncEngine.Operations.Local.Callbacks;
using EvriLix.SyncEngine.Operations.Remote;
using EvriLix.Shared.Contracts;

namespace EvriLix.SyncEngine.Core.Dispatch;

/// <summary>
/// Routes each operation to one of three semaphore-limited lanes. An operation runs at once when
/// its lane has a free permit and the dispatcher is not paused; otherwise it waits in that lane's
/// priority queue until DispatchLoop drains it.
/// </summary>
internal class OperationDispatcher : IOperationDispatcher
{
    /// <summary>
    /// Controls concurrency for <b>reconciliation operations</b> (directory scans, reconciles, dehydration).
    /// <br/>
    /// When exhausted, these operations enqueue to <see cref="_reconciliationQueue"/>.
    /// </summary>
    private readonly SemaphoreSlim _reconciliationSemaphore;

    /// <summary>
    /// Controls concurrency for <b>remote network operations</b> (add, update and delete of remote nodes).
    /// <br/>
    /// When exhausted, these operations enqueue to <see cref="_remoteQueue"/>.
    /// </summary>
    private readonly SemaphoreSlim _remoteSemaphore;

    /// <summary>
    /// Controls concurrency for <b>bulk downloads</b> (hydration) with priority ordering.
    /// <br/>
    /// When exhausted, hydrations enqueue to <see cref="_downloadQueue"/>.
    /// </summary>
    private readonly SemaphoreSlim _downloadSemaphore;

    private readonly ILogger<OperationDispatcher> _logger;
    private readonly IExceptionHandler<OperationDispatcher> _exceptionHandler;

    private readonly PriorityQueue<QueuedOperationRequest, byte> _reconciliationQueue = new();
    /// <summary>
    /// Priorities are byte sizes, so smaller uploads leave first; deletes use long.MinValue and
    /// always come out before any add or update.
    /// </summary>
    private readonly PriorityQueue<QueuedOperationRequest, long> _remoteQueue = new();
    /// <summary>
    /// PriorityQueue dequeues the smallest priority first, so the reversed comparer makes the
    /// highest hint leave first: hint 2 runs before hint 0.
    /// </summary>
    private readonly PriorityQueue<QueuedOperationRequest, byte> _downloadQueue = new(new DescendingByteComparer());
    private readonly Lock _reconciliationLock = new();
    private readonly Lock _remoteLock = new();
    private readonly Lock _downloadLock = new();

    /// <summary>
    /// Woken on every enqueue to a queue, on every completion and on resume, so the loop can sleep
    /// when nothing was dispatched.
    /// </summary>
    private readonly AsyncAutoResetEvent _workAvailable = new();
    private readonly CancellationTokenSource _stopCts = new();

    /// <summary>
    /// Guards the pause state transitions performed by <see cref="Pause"/> and <see cref="Resume"/>.
    /// </summary>
    private readonly Lock _pauseLock = new();
    private bool _isPaused;
    /// <summary>
    /// Created already completed in the constructor, so an unpaused loop passes straight through.
    /// Pause swaps in a fresh, uncompleted source.
    /// </summary>
    private TaskCompletionSource _pauseGate = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private Task? _dispatcherLoop;
    private Func<QueuedOperationRequest, Task>? _processOperation;

    public OperationDispatcher(ILogger<OperationDispatcher> logger, IExceptionHandler<OperationDispatcher> exceptionHandler, int maxReconciliation = 32, int maxRemote = 250, int maxDownload = 250)
    {
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _reconciliationSemaphore = new SemaphoreSlim(maxReconciliation, maxReconciliation);
        _remoteSemaphore = new SemaphoreSlim(maxRemote, maxRemote);
        _downloadSemaphore = new SemaphoreSlim(maxDownload, maxDownload);
        _pauseGate.SetResult();
    }

    public void Start(Func<QueuedOperationRequest, Task> processOperation)
    {
        _processOperation = processOperation;
        // Start must be called only once and before any TryEnqueue; FireAndForget calls
        // _processOperation without a null check.
        _dispatcherLoop = Task.Run(() => DispatchLoop(_stopCts.Token));
    }

    public bool TryEnqueue(OperationInput input, QueuedOperationRequest request)
    {
        // These callback inputs are never queued here; the false return leaves them to the caller.
        if (input is DeleteCallbackInput or RenameCallbackInput
            or DeleteCompletedCallbackInput or RenameCompletedCallbackInput
            or ValidateDataInput or CallbackHydrateInput)
            return false;

        // Download queue: hydrations, ordered by the callback's priority hint (highest first).
        if (input is HydrateInput bulkHydrate)
        {
            // A missing callback or hint maps to 0, the lowest download priority.
            byte downloadPriority = bulkHydrate.CallbackData?.PriorityHint ?? 0;
            EnqueueDownload(request, downloadPriority);
            return true;
        }

        // Remote queue: network operations ordered smallest-first (directories count as 0, deletes go first)
        if (input is AddNodeInput addNode)
        {
            // Directories get 0 so they upload before any non-empty file, which keeps parents
            // ahead of their children in the smallest-first order.
            long addSizePriority = addNode.FileSystemEntry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY) ? 0 : addNode.FileSystemEntry.Length;
            EnqueueRemote(request, addSizePriority);
            return true;
        }

        if (input is UpdateNodeInput updateNode)
        {
            long sizePriority = updateNode.FileSystemEntry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY) ? 0 : updateNode.FileSystemEntry.Length;
            EnqueueRemote(request, sizePriority);
            return true;
        }

        if (input is DeleteNodeInput)
        {
            EnqueueRemote(request, priority: long.MinValue);
            return true;
        }

        // Dehydration goes to the reconciliation queue.
        if (input is DehydrateInput)
        {
            EnqueueReconciliation(request, priority: 1);
            return true;
        }

        // All remaining operations go to the reconciliation queue.
        // Directory scans and directory ReconcileBase get 0 priority; everything else gets 1.
        byte priority = GetReconciliationPriority(input);
        EnqueueReconciliation(request, priority);
        return true;
    }

    public void Pause()
    {
        using (_pauseLock.EnterScope())
        {
            if (_isPaused)
                return;
            _isPaused = true;
            // A new gate is created instead of resetting the old one: a loop already past the old
            // gate finishes its current pass, and the next pass blocks on the new gate.
            _pauseGate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _logger.LogDebug("Operation dispatcher paused");
        }
    }

    /// <summary>
    /// Running operations keep their permits and still finish. Only waiting requests are dropped,
    /// and the return value counts them.
    /// </summary>
    public int ClearQueues()
    {
        int cleared = 0;

        using (_reconciliationLock.EnterScope())
        {
            cleared += _reconciliationQueue.Count;
            _reconciliationQueue.Clear();
        }

        using (_remoteLock.EnterScope())
        {
            cleared += _remoteQueue.Count;
            _remoteQueue.Clear();
        }

        using (_downloadLock.EnterScope())
        {
            cleared += _downloadQueue.Count;
            _downloadQueue.Clear();
        }

        _logger.LogDebug("Cleared {Count} queued operations from dispatcher", cleared);
        return cleared;
    }

    /// <summary>
    /// Resumes the dispatcher after a <see cref="Pause"/> call.
    /// <br/>
    /// <b>Thread-safety:</b> Acquires <see cref="_pauseLock"/> itself — callers must not hold it.
    /// </summary>
    public void Resume()
    {
        using (_pauseLock.EnterScope())
        {
            if (!_isPaused)
                return;
            _isPaused = false;
            // Completing the gate releases the loop, and the signal wakes it if it was parked on
            // _workAvailable, so queued work drains without a new enqueue.
            _pauseGate.TrySetResult();
            _workAvailable.Signal();
            _logger.LogDebug("Operation dispatcher resumed");
        }
    }

    public async Task StopAsync()
    {
        // Cancel comes first so that when Resume releases the loop, it sees the cancelled token
        // and exits instead of dispatching more work.
        _stopCts.Cancel();
        Resume();
        // A signal is sent even when the dispatcher was not paused, because Resume returns early
        // in that case.
        _workAvailable.Signal();

        if (_dispatcherLoop is not null)
        {
            try
            {
                // Waits only for the loop to end. Operations already started by FireAndForget are
                // not awaited.
                await _dispatcherLoop.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Expected during shutdown
            }
        }
    }

    /// <summary>
    /// Enqueues a reconciliation operation.
    /// Tries the reconciliation semaphore; on failure queues by priority.
    /// </summary>
    private void EnqueueReconciliation(QueuedOperationRequest request, byte priority)
    {
        // _isPaused is read without _pauseLock. A request racing with Pause may still start at
        // once; while paused, everything goes to the queue.
        if (!_isPaused && _reconciliationSemaphore.Wait(0))
        {
            FireAndForget(request, _reconciliationSemaphore);
        }
        else
        {
            using (_reconciliationLock.EnterScope())
                _reconciliationQueue.Enqueue(request, priority);

            // The signal is sent after the lock is released, so the woken loop does not block on
            // the queue lock.
            _workAvailable.Signal();
        }
    }

    /// <summary>
    /// Enqueues a network operation (add, update, delete).
    /// Tries remote semaphore; on failure queues by priority.
    /// </summary>
    private void EnqueueRemote(QueuedOperationRequest request, long priority)
    {
        if (!_isPaused && _remoteSemaphore.Wait(0))
        {
            FireAndForget(request, _remoteSemaphore);
        }
        else
        {
            using (_remoteLock.EnterScope())
                _remoteQueue.Enqueue(request, priority);

            _workAvailable.Signal();
        }
    }

    /// <summary>
    /// Enqueues a bulk download (hydration).
    /// Tries download semaphore; on failure queues by priority.
    /// </summary>
    private void EnqueueDownload(QueuedOperationRequest request, byte priority)
    {
        if (!_isPaused && _downloadSemaphore.Wait(0))
        {
            FireAndForget(request, _downloadSemaphore);
        }
        else
        {
            using (_downloadLock.EnterScope())
                _downloadQueue.Enqueue(request, priority);

            _workAvailable.Signal();
        }
    }

    /// <summary>
    /// Central dispatch loop. Waits for work, checks pause, then walks queues in order
    /// (downloads → remote → reconciliation) to dispatch as many operations as semaphores allow.
    /// <br/>
    /// The explicit <see cref="_pauseGate"/> await at the top of every iteration ensures the loop
    /// never polls for work while the dispatcher is paused — it relies on a signal from <see cref="Resume"/>
    /// rather than spinning on an exhausted semaphore count.
    /// </summary>
    private async Task DispatchLoop(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Operation dispatcher started (reconciliation={Reconciliation}, remote={Remote}, download={Download})", _reconciliationSemaphore.CurrentCount, _remoteSemaphore.CurrentCount, _downloadSemaphore.CurrentCount);

        while (!cancellationToken.IsCancellationRequested)
        {
            // A pause that begins after this await does not stop the current pass; the drains
            // below check permits but not _isPaused.
            await _pauseGate.Task.ConfigureAwait(false);
            if (cancellationToken.IsCancellationRequested)
                break;

            // Downloads drain first, so they take free capacity before remote work and
            // reconciliation. Each lane has its own semaphore, so one lane cannot block another.
            int dispatchedCount = TryDispatchFromDownload()
                                + TryDispatchFromRemote()
                                + TryDispatchFromReconciliation();

            if (dispatchedCount == 0)
            {
                // Skipped while anything was dispatched, so the loop makes another pass until
                // every lane is empty or out of permits.
                await _workAvailable.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Drains the download queue while semaphore permits are available.
    /// Returns the number of operations dispatched.
    /// </summary>
    private int TryDispatchFromDownload()
    {
        int dispatched = 0;
        while (TryDequeue(_downloadQueue, _downloadLock, out var req, out var prio))
        {
            if (_downloadSemaphore.Wait(0))
            {
                dispatched++;
                FireAndForget(req, _downloadSemaphore);
                continue;
            }

            // The head item goes back with its original priority when no permit is free, so it
            // keeps its place. The drain stops instead of spinning on a full lane.
            Requeue(_downloadQueue, _downloadLock, req, prio);
            break;
        }
        return dispatched;
    }

    /// <summary>
    /// Drains the remote queue (smallest-first priority) while semaphore permits are available.
    /// Returns the number of operations dispatched.
    /// </summary>
    private int TryDispatchFromRemote()
    {
        int dispatched = 0;
        while (TryDequeue(_remoteQueue, _remoteLock, out var req, out var prio))
        {
            if (_remoteSemaphore.Wait(0))
            {
                dispatched++;
                FireAndForget(req, _remoteSemaphore);
                continue;
            }

            Requeue(_remoteQueue, _remoteLock, req, prio);
            break;
        }
        return dispatched;
    }

    /// <summary>
    /// Drains the reconciliation queue while semaphore permits are available.
    /// Returns the number of operations dispatched.
    /// </summary>
    private int TryDispatchFromReconciliation()
    {
        int dispatched = 0;
        while (TryDequeue(_reconciliationQueue, _reconciliationLock, out var req, out var prio))
        {
            if (_reconciliationSemaphore.Wait(0))
            {
                dispatched++;
                FireAndForget(req, _reconciliationSemaphore);
                continue;
            }

            Requeue(_reconciliationQueue, _reconciliationLock, req, prio);
            break;
        }
        return dispatched;
    }

    private static bool TryDequeue<TPriority>(PriorityQueue<QueuedOperationRequest, TPriority> queue, Lock syncLock, out QueuedOperationRequest request, out TPriority priority)
    {
        using (syncLock.EnterScope())
            return queue.TryDequeue(out request, out priority);
    }

    private static void Requeue<TPriority>(PriorityQueue<QueuedOperationRequest, TPriority> queue, Lock syncLock, QueuedOperationRequest request, TPriority priority)
    {
        using (syncLock.EnterScope())
            queue.Enqueue(request, priority);
    }

    private void FireAndForget(QueuedOperationRequest request, SemaphoreSlim semaphore)
    {
        // The permit is already held when this runs and is released in finally, whatever the
        // outcome, so each permit taken is returned exactly once.
        _ = Task.Run(async () =>
        {
            try
            {
                await _processOperation!(request).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancelled during shutdown
            }
            catch (Exception exception)
            {
                _exceptionHandler.HandleAsError(exception, "Unhandled exception in dispatched operation");
            }
            finally
            {
                semaphore.Release();
                // Freeing a permit may let queued work run, so the loop is woken even when nothing
                // new was enqueued.
                _workAvailable.Signal();
            }
        });
    }

    /// <summary>
    /// Maps a reconciliation operation to its dispatch priority.
    /// Directory scans and ReconcileBase for directories get 0; everything else gets 1.
    /// </summary>
    private static byte GetReconciliationPriority(OperationInput input) => input switch
    {
        DirectoryScanInput => 0,
        ReconcileBaseInput { IsDirectory: true } => 0,
        _ => 1,
    };

    private sealed class DescendingByteComparer : IComparer<byte>
    {
        public int Compare(byte x, byte y) => y.CompareTo(x);
    }
}

/// <summary>
/// Stores one signal when no one is waiting and releases one waiter per signal. Several signals
/// with no waiter collapse into one wake-up.
/// </summary>
internal sealed class AsyncAutoResetEvent
{
    private readonly Queue<TaskCompletionSource> _waiters = new();
    private readonly object _lock = new();
    private bool _signaled;

    public void Signal()
    {
        TaskCompletionSource? toResume = null;
        lock (_lock)
        {
            if (_waiters.Count > 0)
            {
                toResume = _waiters.Dequeue();
            }
            else
            {
                _signaled = true;
            }
        }

        // Completed outside the lock; the continuation runs asynchronously in any case because of
        // RunContinuationsAsynchronously.
        toResume?.TrySetResult();
    }

    public Task WaitAsync(CancellationToken cancellationToken)
    {
        lock (_lock)
        {
            if (_signaled)
            {
                _signaled = false;
                return Task.CompletedTask;
            }

            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // On cancellation the waiting task faults with OperationCanceledException, which
            // StopAsync catches. The registration is disposed once the task ends by either path.
            var registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
            _ = tcs.Task.ContinueWith(
                static (_, state) => ((CancellationTokenRegistration)state!).Dispose(),
                registration,
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            _waiters.Enqueue(tcs);
            return tcs.Task;
        }
    }
}
