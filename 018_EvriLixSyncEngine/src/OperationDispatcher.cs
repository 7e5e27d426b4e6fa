/*
 * Routes operation requests into three tiers (reconciliation, remote, download), each capped by
 * its own semaphore and backed by a priority queue under its own lock. TryEnqueue picks the tier
 * from the input type. Each enqueue path runs the request at once when the dispatcher is unpaused
 * and a permit is free; otherwise it queues the request and signals the AsyncAutoResetEvent. The
 * background loop launched by Start waits on the pause gate, then drains the download, remote and
 * reconciliation queues while permits last, and parks on the event when nothing went out. Each
 * finished run releases its permit and signals the loop, so queued work resumes as permits free
 * up.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System.Threading;

namespace EvriLix.SyncEngine;

/// <summary>
/// Each max value is both the initial and the maximum count of its tier's semaphore, so a tier's
/// in-flight count is read everywhere as max minus CurrentCount.
/// </summary>
internal class OperationDispatcher(
    ILogger<OperationDispatcher> logger,
    IExceptionHandler<OperationDispatcher> exceptionHandler,
    int maxReconciliation = 8,
    int maxRemote = 250,
    int maxDownload = 250)
    : IOperationDispatcher
{
    // Three-tier priority queue:
    //   Reconciliation — scans/reconciles; priority 0 = directory scans,
    //                    1 = everything else
    //   Remote         — node changes; priority = file size (ascending), deletes first
    //   Download       — hydrations; priority = callback priority hint (highest first)
    private readonly SemaphoreSlim _reconciliationSemaphore = new(maxReconciliation, maxReconciliation);
    private readonly SemaphoreSlim _remoteSemaphore = new(maxRemote, maxRemote);
    private readonly SemaphoreSlim _downloadSemaphore = new(maxDownload, maxDownload);
    /// <summary>
    /// Byte priorities use the default comparer, so the smallest value dequeues first: 0 (directory
    /// scans) before 1.
    /// </summary>
    private readonly PriorityQueue<QueuedOperationRequest, byte> _reconciliationQueue = new();
    /// <summary>
    /// Lower values go first: directories at 0, files by length, deletes at long.MinValue ahead of
    /// everything.
    /// </summary>
    private readonly PriorityQueue<QueuedOperationRequest, long> _remoteQueue = new();
    /// <summary>
    /// The descending comparer makes a hint of 255 dequeue before a hint of 0.
    /// </summary>
    private readonly PriorityQueue<QueuedOperationRequest, byte> _downloadQueue = new(new DescendingByteComparer());
    /// <summary>
    /// Each lock guards only its own queue, because PriorityQueue is not thread-safe; the
    /// semaphores are used outside these locks.
    /// </summary>
    private readonly Lock _reconciliationLock = new();
    private readonly Lock _remoteLock = new();
    private readonly Lock _downloadLock = new();
    private readonly Lock _pauseLock = new();
    /// <summary>
    /// Wakes the dispatch loop; repeated signals while it is busy collapse into one pending
    /// wake-up.
    /// </summary>
    private readonly AsyncAutoResetEvent _workAvailable = new();
    private readonly CancellationTokenSource _stopCts = new();

    private bool _isPaused;
    /// <summary>
    /// The gate starts completed so the loop runs at once; Pause swaps in an incomplete gate and
    /// Resume completes it.
    /// </summary>
    private TaskCompletionSource _pauseGate = CreateOpenGate();
    private Task? _dispatcherLoop;
    private Func<QueuedOperationRequest, Task>? _processOperation;

    private static TaskCompletionSource CreateOpenGate()
    {
        var gate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        gate.SetResult();
        return gate;
    }

    // Reconciliation permits shrink as remote traffic grows, but never
    // below one: remote traffic gets the pipeline first while reconcile
    // traffic stays dispatchable.
    internal int ReconciliationLimit =>
        CalculateReconciliationLimit(maxReconciliation, maxRemote, maxRemote - _remoteSemaphore.CurrentCount);

    /// <summary>
    /// Example with the defaults 8 and 250: at 125 remote in use, reserved = 7*125/250 = 3 by
    /// integer division, giving a limit of 5; at 250 in use the limit is 1; at 0 it is 8. Clamping
    /// remoteInUse keeps reserved between 0 and maxReconciliation - 1.
    /// </summary>
    internal static int CalculateReconciliationLimit(int maxReconciliation, int maxRemote, int remoteInUse)
    {
        int reserved = (maxReconciliation - 1) * Math.Clamp(remoteInUse, 0, maxRemote) / maxRemote;
        return Math.Clamp(maxReconciliation - reserved, 1, maxReconciliation);
    }

    private bool HasReconciliationHeadroom()
    {
        // With a limit of 1 and one reconciliation already running, no further reconciliation
        // starts even if semaphore permits remain.
        return (maxReconciliation - _reconciliationSemaphore.CurrentCount) < ReconciliationLimit;
    }

    public DispatcherKnobs ReadKnobs()
    {
        // Each value is read separately without a shared lock, so the snapshot can mix moments.
        return new DispatcherKnobs
        {
            IsPaused = _isPaused,
            ReconciliationInFlight = maxReconciliation - _reconciliationSemaphore.CurrentCount,
            ReconciliationLimit = ReconciliationLimit,
            ReconciliationCap = maxReconciliation,
            ReconciliationQueued = CountQueued(_reconciliationQueue, _reconciliationLock),
            RemoteInFlight = maxRemote - _remoteSemaphore.CurrentCount,
            RemoteCap = maxRemote,
            RemoteQueued = CountQueued(_remoteQueue, _remoteLock),
            DownloadInFlight = maxDownload - _downloadSemaphore.CurrentCount,
            DownloadCap = maxDownload,
            DownloadQueued = CountQueued(_downloadQueue, _downloadLock),
        };
    }

    private static int CountQueued<TPriority>(PriorityQueue<QueuedOperationRequest, TPriority> queue, Lock syncLock)
    {
        using (syncLock.EnterScope())
        {
            return queue.Count;
        }
    }

    /// <summary>
    /// Supplies the delegate every dispatched request is passed to, then runs the loop on the
    /// thread pool until _stopCts is cancelled.
    /// </summary>
    public void Start(Func<QueuedOperationRequest, Task> processOperation)
    {
        _processOperation = processOperation;
        _dispatcherLoop = Task.Run(() => DispatchLoop(_stopCts.Token));
    }

    public bool TryEnqueue(QueuedOperationRequest request)
    {
        switch (request.Input)
        {
            // Callback-event payloads are not dispatched.
            case DeleteCallbackInput or RenameCallbackInput or
                 DeleteCompletedCallbackInput or RenameCompletedCallbackInput or
                 ValidateDataInput or CallbackHydrateInput:
                return false;
            case HydrateInput hydrate:
            {
                // Missing callback data gives priority 0, the lowest under the descending
                // comparer.
                byte priority = hydrate.CallbackData?.PriorityHint ?? 0;
                EnqueueDownload(request, priority);
                return true;
            }
            case AddNodeInput { FileSystemEntry: var entry }:
            {
                // Directories count as size 0, so they go ahead of any non-empty file.
                long size = entry.Attributes.HasFlag(FileAttributesEx.Directory) ? 0 : entry.Length;
                EnqueueRemote(request, size);
                return true;
            }
            case UpdateNodeInput { FileSystemEntry: var entry }:
            {
                long size = entry.Attributes.HasFlag(FileAttributesEx.Directory) ? 0 : entry.Length;
                EnqueueRemote(request, size);
                return true;
            }
            // Deletes go to the head of the remote queue.
            case EvaluateDeleteRootInput or DeleteNodeInput:
                EnqueueRemote(request, long.MinValue);
                return true;
            case DehydrateInput:
                // Dehydration shares reconciliation priority 1 with non-directory reconciles.
                EnqueueReconciliation(request, priority: 1);
                return true;
            default:
                byte reconciliationPriority = GetReconciliationPriority(request.Input);
                EnqueueReconciliation(request, reconciliationPriority);
                return true;
        }
    }

    public void Pause()
    {
        // The gate is replaced only on the unpaused-to-paused transition, so repeated Pause calls
        // keep one gate that a single Resume opens. Running operations continue; new requests fall
        // through to the queues because the fast paths check _isPaused.
        using (_pauseLock.EnterScope())
        {
            if (_isPaused)
            {
                return;
            }

            _isPaused = true;
            _pauseGate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            logger.LogDebug("Operation dispatcher paused");
        }
    }

    /// <summary>
    /// Returns how many queued requests were dropped; operations already dispatched keep running
    /// and still release their permits.
    /// </summary>
    public int ClearQueues()
    {
        int cleared = Drain(_reconciliationQueue, _reconciliationLock);
        cleared += Drain(_remoteQueue, _remoteLock);
        cleared += Drain(_downloadQueue, _downloadLock);
        return cleared;
    }

    private static int Drain<TPriority>(PriorityQueue<QueuedOperationRequest, TPriority> queue, Lock syncLock)
    {
        using (syncLock.EnterScope())
        {
            int cleared = queue.Count;
            queue.Clear();
            return cleared;
        }
    }

    public void Resume()
    {
        using (_pauseLock.EnterScope())
        {
            if (!_isPaused)
            {
                return;
            }

            _isPaused = false;
            // Opening the gate and then signalling lets the loop re-check the queues filled during
            // the pause, even if it was parked on the event.
            _pauseGate.TrySetResult();
            _workAvailable.Signal();
            logger.LogDebug("Operation dispatcher resumed");
        }
    }

    public async Task StopAsync()
    {
        // Cancel comes first so the loop exits on its next check; Resume opens the gate if paused,
        // and Signal wakes a loop that checked the token just before parking.
        _stopCts.Cancel();
        Resume();
        _workAvailable.Signal();

        if (_dispatcherLoop is not null)
        {
            try
            {
                // A loop cancelled while parked ends with OperationCanceledException from
                // WaitAsync; that ending is treated as a normal stop.
                await _dispatcherLoop.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>
    /// Tier enqueue functions. Each dispatches directly when the dispatcher
    /// is not paused and the tier has a free permit; otherwise the request
    /// is queued and the dispatch loop is woken.
    /// </summary>
    private void EnqueueReconciliation(QueuedOperationRequest request, byte priority)
    {
        // Wait(0) never blocks; it just takes a permit if one is free, and the request then runs
        // without touching the queue.
        if (!_isPaused && HasReconciliationHeadroom() && _reconciliationSemaphore.Wait(0))
        {
            FireAndForget(request, _reconciliationSemaphore);
            return;
        }

        using (_reconciliationLock.EnterScope())
        {
            _reconciliationQueue.Enqueue(request, priority);
        }

        // The queued request waits until the loop's next pass finds a free permit.
        _workAvailable.Signal();
    }

    private void EnqueueRemote(QueuedOperationRequest request, long priority)
    {
        if (!_isPaused && _remoteSemaphore.Wait(0))
        {
            FireAndForget(request, _remoteSemaphore);
            return;
        }

        using (_remoteLock.EnterScope())
        {
            _remoteQueue.Enqueue(request, priority);
        }

        _workAvailable.Signal();
    }

    private void EnqueueDownload(QueuedOperationRequest request, byte priority)
    {
        if (!_isPaused && _downloadSemaphore.Wait(0))
        {
            FireAndForget(request, _downloadSemaphore);
            return;
        }

        using (_downloadLock.EnterScope())
        {
            _downloadQueue.Enqueue(request, priority);
        }

        _workAvailable.Signal();
    }

    private sealed class DescendingByteComparer : IComparer<byte>
    {
        /// <summary>
        /// Swapping the arguments reverses the order, turning the min-heap into a max-heap.
        /// </summary>
        public int Compare(byte x, byte y) => y.CompareTo(x);
    }

    private async Task DispatchLoop(CancellationToken ct)
    {
        logger.LogInformation(
            "Operation dispatcher started (reconciliation={Reconciliation}, remote={Remote}, download={Download})",
            _reconciliationSemaphore.CurrentCount,
            _remoteSemaphore.CurrentCount,
            _downloadSemaphore.CurrentCount);

        while (!ct.IsCancellationRequested)
        {
            // While paused, the loop stays here; requests keep accumulating in the queues.
            await _pauseGate.Task.ConfigureAwait(false);

            // Download first, then remote, then reconciliation.
            int dispatched = TryDispatchFromDownload();
            dispatched += TryDispatchFromRemote();
            dispatched += TryDispatchFromReconciliation();

            // The loop parks only after a pass that dispatched nothing; signals raised during the
            // pass leave the event set, so the next WaitAsync returns immediately and no wake-up
            // is lost.
            if (dispatched == 0)
            {
                await _workAvailable.WaitAsync(ct).ConfigureAwait(false);
            }
        }
    }

    private int TryDispatchFromDownload()
    {
        int dispatched = 0;
        while (true)
        {
            if (!TryDequeue(_downloadQueue, _downloadLock, out var request, out var priority))
            {
                break;
            }

            // The request is dequeued before a permit is tried; with no permit it goes back with
            // its old priority and draining stops until a finishing operation signals.
            // PriorityQueue does not keep insertion order among equal priorities.
            if (!_downloadSemaphore.Wait(0))
            {
                Requeue(_downloadQueue, _downloadLock, request, priority);
                break;
            }

            dispatched++;
            FireAndForget(request, _downloadSemaphore);
        }

        return dispatched;
    }

    private int TryDispatchFromRemote()
    {
        int dispatched = 0;
        while (true)
        {
            if (!TryDequeue(_remoteQueue, _remoteLock, out var request, out var priority))
            {
                break;
            }

            if (!_remoteSemaphore.Wait(0))
            {
                Requeue(_remoteQueue, _remoteLock, request, priority);
                break;
            }

            dispatched++;
            FireAndForget(request, _remoteSemaphore);
        }

        return dispatched;
    }

    private int TryDispatchFromReconciliation()
    {
        int dispatched = 0;
        while (true)
        {
            if (!TryDequeue(_reconciliationQueue, _reconciliationLock, out var request, out var priority))
            {
                break;
            }

            // Still honor the pressure-scaled limit; the head stays queued
            // until headroom frees up.
            if (!HasReconciliationHeadroom() || !_reconciliationSemaphore.Wait(0))
            {
                Requeue(_reconciliationQueue, _reconciliationLock, request, priority);
                break;
            }

            dispatched++;
            FireAndForget(request, _reconciliationSemaphore);
        }

        return dispatched;
    }

    private static bool TryDequeue<TPriority>(
        PriorityQueue<QueuedOperationRequest, TPriority> queue,
        Lock syncLock,
        out QueuedOperationRequest request,
        out TPriority priority)
    {
        using (syncLock.EnterScope())
        {
            // The lock is held only for the dequeue, so enqueuers are never blocked while an
            // operation runs.
            return queue.TryDequeue(out request, out priority);
        }
    }

    private static void Requeue<TPriority>(
        PriorityQueue<QueuedOperationRequest, TPriority> queue,
        Lock syncLock,
        QueuedOperationRequest request,
        TPriority priority)
    {
        using (syncLock.EnterScope())
        {
            queue.Enqueue(request, priority);
        }
    }

    private void FireAndForget(QueuedOperationRequest request, SemaphoreSlim semaphore)
    {
        // Task.Run keeps the operation off the enqueuing caller's thread and off the dispatch
        // loop.
        _ = Task.Run(async () =>
        {
            try
            {
                await _processOperation!(request).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Shutting down; nothing to do.
            }
            catch (Exception ex)
            {
                exceptionHandler.HandleAsError(ex, "Unhandled exception in dispatched operation", true);
            }
            finally
            {
                // Runs whatever the outcome, so every acquired permit is returned; the signal lets
                // the loop use it for queued work.
                semaphore.Release();
                _workAvailable.Signal();
            }
        });
    }

    /// <summary>
    /// Both directory scans and directory reconciles get 0 and dequeue ahead of priority-1 work.
    /// </summary>
    private static byte GetReconciliationPriority(OperationInput input) => input switch
    {
        // Directory scans outrank everything else.
        DirectoryScanInput => 0,
        ReconcileBaseInput { IsDirectory: true } => 0,
        _ => 1,
    };
}
