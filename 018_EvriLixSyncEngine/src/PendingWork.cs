using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.SyncEngine;

/// <summary>
/// Tracks outstanding engine work so the orchestrator knows when the engine has gone idle.
/// Each dispatch request occupies a slot from enqueue until its pipeline finishes — the
/// count rises synchronously at dispatch, not when a runner picks the request up, so no
/// window exists in which the engine looks idle while work is still queued.
///
/// <para>A dispatch opens its slot through <see cref="BeginDispatchScope"/> rather than
/// through <see cref="Increment"/>/<see cref="Decrement"/>: the scope decrements in
/// Dispose, so a request that is dropped without ever reaching its pipeline still closes
/// its slot instead of stranding the counter above zero forever. A strand blocks
/// <see cref="WaitForIdleAsync"/> indefinitely.</para>
///
/// <para>Idle is signalled by a <see cref="TaskCompletionSource"/> installed while the engine
/// is busy and completed the moment the last outstanding operation finishes. This makes
/// <see cref="WaitForIdleAsync"/> fully event driven: it resolves the instant work completes,
/// and completions that arrive while sibling runners are still mid-flight never drop the
/// count to zero until everything has genuinely finished.</para>
/// </summary>
internal sealed class PendingWork
{
    private readonly IExceptionHandler<PendingWork> _exceptionHandler;
    private readonly ILogger<PendingWork> _logger;
    private readonly Lock _idleLock = new();

    private readonly BehaviorSubject<bool> _hasActiveOperations = new(false);

    private int _pendingOperations;
    private long _completedOperations;

    /// <summary>
    /// Completed while the engine is idle and swapped for a fresh pending instance when work
    /// arrives. Guarded by <see cref="_idleLock"/>.
    /// </summary>
    private TaskCompletionSource _idleTcs = CreateCompletedIdleTcs();

    public PendingWork(IExceptionHandler<PendingWork> exceptionHandler, ILogger<PendingWork> logger)
    {
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    /// <summary>Number of dispatch requests admitted but not yet settled.</summary>
    public int ActiveCount => _pendingOperations;

    /// <summary>
    /// Number of balanced <see cref="Decrement"/> calls since the engine started.
    /// </summary>
    public long CompletedCount => Interlocked.Read(ref _completedOperations);

    public Observable<bool> HasActiveOperations => _hasActiveOperations;

    /// <summary>
    /// Opens this dispatch's slot and guarantees it closes. Disposing the returned scope
    /// performs the matching <see cref="Decrement"/> exactly once, on every outcome of the
    /// dispatch.
    /// </summary>
    public IDisposable BeginDispatchScope()
    {
        Increment();
        return new DispatchScope(this);
    }

    /// <summary>
    /// Waits until the pending count drops to zero. When the engine is already idle this resolves
    /// immediately. The wait is event driven: it completes the instant the last outstanding
    /// operation finishes — see <see cref="Decrement"/> — so there is no polling or timeout.
    /// </summary>
    /// <param name="ct">Cancels the wait.</param>
    public Task WaitForIdleAsync(CancellationToken ct)
    {
        using (_idleLock.EnterScope())
            return _idleTcs.Task.WaitAsync(ct);
    }

    public void Increment()
    {
        using (_idleLock.EnterScope())
        {
            int next = ++_pendingOperations;

            if (next == 1)
            {
                // Idle → busy. Retire the completed idle TCS and expose a pending one for the
                // duration of this busy period, so WaitForIdleAsync blocks until work drains.
                _logger.LogInformation("[IDLE] Engine left idle");
                // RunContinuationsAsynchronously keeps awaiting code from running inline inside
                // Decrement while _idleLock is held.
                _idleTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                // OnNext runs under the lock so the busy and idle notifications reach subscribers
                // in the same order as the count changes.
                _hasActiveOperations.OnNext(true);
            }
        }
    }

    public void Decrement()
    {
        using (_idleLock.EnterScope())
        {
            // Refusing to go below zero keeps the next Increment's test for 1 correct, so a stray
            // decrement cannot hide an idle-to-busy transition.
            if (_pendingOperations == 0)
            {
                _exceptionHandler.HandleAsError(new OperationFailedException(
                    "Pending-operation count decremented below zero"),
                    "Unbalanced pending-operation accounting");
                return;
            }

            // Counted AFTER the guard above: an unbalanced decrement is an engine bug
            // that must not inflate the settlement count.
            Interlocked.Increment(ref _completedOperations);

            int next = --_pendingOperations;

            if (next == 0)
            {
                // Last operation finished — the engine is idle. Flag it and signal the TCS the
                // orchestrator is awaiting, so the wait resolves the moment work drains.
                _logger.LogInformation("[IDLE] Engine reached idle");
                // TrySetResult rather than SetResult, because the TCS in place may already be
                // completed.
                _idleTcs.TrySetResult();
                _hasActiveOperations.OnNext(false);
            }
        }
    }

    /// <summary>
    /// Decrements the pending count once per discarded dispatch. Each step goes through
    /// <see cref="Decrement"/>, so the count never goes negative.
    /// </summary>
    public void DecrementDiscarded(int discarded)
    {
        // A zero or negative discarded count does nothing.
        for (int i = 0; i < discarded; i++)
            Decrement();
    }

    private static TaskCompletionSource CreateCompletedIdleTcs()
    {
        TaskCompletionSource tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
        // The engine starts idle, so a wait made before any work returns immediately.
        tcs.SetResult();
        return tcs;
    }

    /// <summary>Owns one dispatch's slot; Dispose returns it exactly once.</summary>
    private sealed class DispatchScope : IDisposable
    {
        private readonly PendingWork _owner;
        private int _disposed;

        public DispatchScope(PendingWork owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            // Exchange, not a plain flag: two exit paths racing on the same request
            // must return the slot once — a double Decrement would steal another
            // dispatch's slot off the count.
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                _owner.Decrement();
        }
    }
}
