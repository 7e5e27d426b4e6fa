using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EvriLix.Core;

/// <summary>
/// Sends each <see cref="NotificationEvent"/> as a <see cref="NotificationBatch"/> after a shared delay, subject to throttling. Every notification event is grouped per <see cref="NotificationCategory"/>
/// and <see cref="NotificationEvent.AggregationKey"/> within the notification policy (<see cref="NotificationPolicy"/>)
/// </summary>
internal sealed class NotificationBatcher : INotificationBatcher
{
    private readonly TimeProvider _timeProvider;
    private readonly ITimer _timer;
    private readonly IExceptionHandler<NotificationBatcher> _exceptionHandler;

    // We use a standard .NET lock mechanism, due to R3 "Operator 'Subject' does not acquire and release locks on the inner source."
    private readonly Lock _gate = new Lock();
    /// <summary>
    /// One pending group per category and aggregation key; a group stays after draining until its
    /// burst cooldown passes.
    /// </summary>
    private readonly Dictionary<(NotificationCategory Category, string Key), PendingKey> _pending = new();

    private readonly Subject<NotificationBatch> _batches = new Subject<NotificationBatch>();

    /// <summary>
    /// Checked under _gate; once set, Add, Clear and flushes do nothing.
    /// </summary>
    private bool _disposed;

    public NotificationBatcher(ITimeProvidersSource timeProvidersSource, IExceptionHandler<NotificationBatcher> exceptionHandler)
    {
        _timeProvider = timeProvidersSource.Default;
        _exceptionHandler = exceptionHandler;
        // Single shared timer, rearmed by Reschedule for the earliest due window rather than one
        // timer per group.
        _timer = _timeProvider.CreateStoppedTimer(_ => OnWindowElapsed(), null);
    }

    public Observable<NotificationBatch> Batches => _batches;

    public void Add(NotificationEvent notificationEvent, NotificationPolicy policy)
    {
        NotificationBatch? capped;
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            // Group state only changes under the lock.
            capped = Accumulate(notificationEvent, policy);
            Reschedule();
        }

        // Emitted outside the lock so subscribers cannot deadlock against Add or the timer
        // callback.
        Emit(capped);
    }

    public void Clear(NotificationCategory category)
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            // ToArray copies the keys first because removing while enumerating the dictionary
            // would throw.
            foreach (var key in _pending.Keys.Where(k => k.Category == category).ToArray())
            {
                _pending.Remove(key);
            }

            // Removed groups may have been the earliest due, so the timer is rearmed or stopped.
            Reschedule();
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _pending.Clear();
            // Timer is disposed under the lock so no callback can start flushing after _disposed
            // is seen false.
            _timer.Dispose();
        }

        // Completing the subject outside the lock; an emit already in flight then hits
        // ObjectDisposedException, which Emit swallows.
        _batches.Dispose();
    }

    private NotificationBatch? Accumulate(NotificationEvent notificationEvent, NotificationPolicy policy)
    {
        var key = (notificationEvent.Category, notificationEvent.AggregationKey);
        var now = _timeProvider.GetTimestamp();
        if (!_pending.TryGetValue(key, out var state))
        {
            state = new PendingKey();
            _pending.Add(key, state);
        }

        // A new window starts when the group was idle
        if (state.Events.Count == 0)
        {
            // The policy is fixed for the whole window; a different policy passed mid-window is
            // ignored until the group drains.
            state.Policy = policy;
            state.WindowOpenedTimestamp = now;
        }

        // Example: with a 30 s gap, an event 45 s after the previous one resets the burst count to
        // 0 before adding.
        if (state.LastEventTimestamp is { } lastEventTimestamp && _timeProvider.GetElapsedTime(lastEventTimestamp, now) > state.Policy.BurstResetGap)
        {
            state.BurstTotal = 0;
        }

        state.LastEventTimestamp = now;
        state.Events.Add(notificationEvent);

        // A full batch is sent right away instead of waiting for the window to elapse
        if (state.Events.Count < state.Policy.MaxBatchSize)
        {
            return null;
        }

        return TakeBatch(key, state);
    }

    private void OnWindowElapsed()
    {
        try
        {
            FlushDueWindows();
        }
        catch (System.Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to flush notification batches");
        }
    }

    private void FlushDueWindows()
    {
        List<NotificationBatch>? batches = null;
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            foreach (var (key, state) in _pending)
            {
                // Window is measured from the first event, so later events never postpone the
                // flush.
                if (state.Events.Count == 0 || _timeProvider.GetElapsedTime(state.WindowOpenedTimestamp) < state.Policy.Window)
                {
                    continue;
                }

                batches ??= new List<NotificationBatch>();
                // TakeBatch mutates only the PendingKey value, not the dictionary, so this
                // enumeration stays valid.
                batches.Add(TakeBatch(key, state));
            }

            // Prune the rate limit state after a large enough cooldown
            Reschedule();
        }

        if (batches is null)
        {
            return;
        }

        foreach (var batch in batches)
        {
            Emit(batch);
        }
    }

    // Window boundaries never move, so a group can only become due at 1) its opening window (timestamp + policy window) or 2) the throttling boundary when
    // more events fall into the group than configured
    private static NotificationBatch TakeBatch((NotificationCategory Category, string Key) key, PendingKey state)
    {
        var events = state.Events.ToArray();
        state.Events.Clear();
        // BurstTotal accumulates across batches until a quiet gap resets it, e.g. batches of 10
        // and 3 report 10 then 13.
        state.BurstTotal += events.Length;
        return new NotificationBatch(key.Category, key.Key, events, state.BurstTotal);
    }

    // Reschedule wakes the timer for the earliest due window, so a group whose window has already elapsed while a coarser one stays pending is still
    // flushed when the timer fires, without any per-group timer bookkeeping.
    private void Reschedule()
    {
        TimeSpan next = TimeSpan.MaxValue;
        List<(NotificationCategory Category, string Key)>? expired = null;
        foreach (var (key, state) in _pending)
        {
            if (state.Events.Count == 0)
            {
                // A drained group keeps its burst total until the cooldown passes
                if (state.LastEventTimestamp is { } lastEventTimestamp &&
                    _timeProvider.GetElapsedTime(lastEventTimestamp) > state.Policy.BurstResetGap)
                {
                    expired ??= new List<(NotificationCategory Category, string Key)>();
                    expired.Add(key);
                }

                continue;
            }

            var remaining = state.Policy.Window - _timeProvider.GetElapsedTime(state.WindowOpenedTimestamp);
            // Overdue windows are clamped to zero so the timer fires at once instead of being
            // given a negative delay.
            if (remaining < TimeSpan.Zero)
            {
                remaining = TimeSpan.Zero;
            }

            if (remaining < next)
            {
                next = remaining;
            }
        }

        if (expired is not null)
        {
            foreach (var key in expired)
            {
                _pending.Remove(key);
            }
        }

        if (next == TimeSpan.MaxValue)
        {
            // No non-empty group remains, so the timer is stopped; drained groups are pruned only
            // by a later Reschedule call.
            _timer.Stop();
        }
        else
        {
            _timer.InvokeOnce(next);
        }
    }

    private void Emit(NotificationBatch? batch)
    {
        if (batch is null)
        {
            return;
        }

        try
        {
            _batches.OnNext(batch);
        }
        catch (ObjectDisposedException)
        {
            // Disposed while the flush was in flight; nothing left to notify
        }
    }

    private sealed class PendingKey
    {
        /// <summary>
        /// Non-empty only while a window is open; empty means the group is idle.
        /// </summary>
        public List<NotificationEvent> Events { get; } = new List<NotificationEvent>();
        public long WindowOpenedTimestamp { get; set; }
        public long? LastEventTimestamp { get; set; }
        public int BurstTotal { get; set; }
        public NotificationPolicy Policy { get; set; } = NotificationPolicy.Default;
    }
}
