namespace EvriLix.SyncEngine;

/// <summary>
/// Mutable retry-queue entry. One per item pending a retry.
/// Holds the target plus a scheduled timer that fires after the
/// backoff interval and schedules another reconcile.
/// </summary>
internal sealed class RetryEntry
{
    public RetryEntry(ItemIdentity target, int retryCount, Type? queuedBy)
    {
        Target = target;
        RetryCount = retryCount;
        QueuedBy = queuedBy;
    }

    /// <summary>
    /// The item's identity — the FileId plus NodeKey it is looked up under
    /// (<see cref="ItemIdentity"/>). Enqueue merges re-aim this.
    /// </summary>
    public ItemIdentity Target { get; set; }

    public Type? QueuedBy { get; }
    public int RetryCount { get; }

    /// <summary>
    /// Carried delete origin: the backoff re-dispatch of an item classified for
    /// delete-evaluation drives that evaluation off the node, not the generic reconcile.
    /// </summary>
    public DeleteOrigin? CarriedDeleteOrigin { get; set; }

    /// <summary>
    /// True between scheduling and firing (or cancelling) the timer.
    /// </summary>
    public bool IsPending => _scheduled;

    private System.Threading.ITimer? _timer;
    private long _scheduledTimestamp;
    private TimeSpan _delay;
    private bool _scheduled;
    private volatile bool _dispatchPending;

    /// <summary>
    /// Schedules the timer that dispatches the retry path when the delay elapses.
    /// The callback is not kept in an instance slot — it lives in the timer's own
    /// closure.
    /// </summary>
    public void ScheduleTimer(TimeProvider timeProvider, TimeSpan delay, Action callback)
    {
        // A monotonic timestamp rather than wall time, so IsImminent is unaffected by clock
        // changes.
        _scheduledTimestamp = timeProvider.GetTimestamp();
        _delay = delay;
        _scheduled = true;

        // A one-shot timer: an infinite period means it fires once.
        _timer = timeProvider.CreateTimer(
            _ => { callback(); },
            null,
            delay,
            System.Threading.Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// True when this entry has fired but its dispatch has not yet been queued, or its delay
    /// has less than <paramref name="threshold"/> left — the entry will re-wake a
    /// worker within the threshold. Backs <see cref="RetryQueue.HasImminentRetries"/>.
    /// </summary>
    public bool IsImminent(TimeProvider timeProvider, TimeSpan threshold)
    {
        // Checked first because MarkFired has already cleared _scheduled, and a fired entry still
        // about to dispatch must count as imminent.
        if (_dispatchPending)
            return true;

        if (!_scheduled)
            return false;

        TimeSpan elapsed = timeProvider.GetElapsedTime(_scheduledTimestamp);
        // This is zero or negative once the delay has passed, so an overdue entry whose timer has
        // not run yet still counts as imminent.
        return _delay - elapsed <= threshold;
    }

    /// <summary>
    /// Inside the timer callback: closes the re-arm window and marks the dispatch as in
    /// flight for <see cref="IsImminent"/>. Called under the queue lock.
    /// </summary>
    public void MarkFired()
    {
        _scheduled = false;
        _dispatchPending = true;
    }

    /// <summary>End of the timer callback: the dispatch queued its work.</summary>
    public void MarkDispatched() => _dispatchPending = false;

    /// <summary>
    /// Cancels the scheduled timer, if any. Every caller holds the queue's lock scope,
    /// which serializes against <see cref="ScheduleTimer"/>.
    /// </summary>
    public void CancelTimer()
    {
        // Disposing the timer cancels it from firing again, but a callback that is already running
        // goes ahead; DispatchRetry's membership check handles that case.
        _timer?.Dispose();
        _timer = null;
        _scheduled = false;
    }
}
