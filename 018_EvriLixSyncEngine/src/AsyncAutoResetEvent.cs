namespace EvriLix.SyncEngine;

/// <summary>
/// Auto-resetting async gate. Each <see cref="Signal"/> releases
/// exactly one waiter; if no waiter is currently parked, the next
/// <see cref="WaitAsync"/> completes immediately. Repeated Signals
/// between waits are coalesced (one-shot pending flag) because the
/// caller drains work each iteration anyway.
/// </summary>
internal sealed class AsyncAutoResetEvent
{
    private readonly Queue<TaskCompletionSource> _waiters = [];
    private readonly object _lock = new();
    private bool _signaled;

    public void Signal()
    {
        TaskCompletionSource? toRelease = null;
        lock (_lock)
        {
            // One signal releases the oldest waiter in FIFO order.
            while (toRelease is null && _waiters.Count > 0)
            {
                var candidate = _waiters.Dequeue();
                if (!candidate.Task.IsCompleted)
                {
                    toRelease = candidate;
                }
            }

            if (toRelease is null)
            {
                // With no waiter, the signal is stored as a flag. Any number of signals collapse
                // into one wake-up.
                _signaled = true;
            }
        }

        // Completed outside the lock. The waiter was created with RunContinuationsAsynchronously,
        // so its continuations do not run here.
        if (toRelease is not null && !toRelease.TrySetResult())
        {
            Signal();
        }
    }

    public Task WaitAsync(CancellationToken ct)
    {
        TaskCompletionSource tcs;
        lock (_lock)
        {
            if (_signaled)
            {
                _signaled = false;
                return Task.CompletedTask;
            }

            tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // A cancelled waiter stays in _waiters. A later Signal skips it and passes the
            // signal on.
            var registration = ct.Register(() => tcs.TrySetCanceled(ct));
            // Disposing the registration once the task completes keeps a long-lived token from
            // holding on to finished waiters.
            tcs.Task.ContinueWith(
                static (_, state) => ((CancellationTokenRegistration)state!).Dispose(),
                registration,
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            _waiters.Enqueue(tcs);
        }

        return tcs.Task;
    }
}
