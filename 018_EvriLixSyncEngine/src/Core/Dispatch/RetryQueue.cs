using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Operations.Local;

namespace EvriLix.SyncEngine.Core.Dispatch;

/// <summary>
/// Timer-based retry queue for operations that have to be retried later, featuring:
/// <list type="bullet">
/// <item><description>Exponential backoff with jitter (capped at 5 minutes before jitter)</description></item>
/// <item><description>Per-file <see cref="FileId"/> tracking with coalescing of concurrent retries</description></item>
/// <item><description>Flood guard — after <see cref="MaxRetries"/> retries, <see cref="Enqueue"/> returns <c>false</c>
/// so the caller can fail the operation rather than looping forever on a permanently unavailable file.</description></item>
/// </list>
/// <para/>
/// All operations are thread-safe — the underlying <see cref="ConcurrentDictionary{TKey, TValue}"/> handles concurrent
/// enqueue/cancel/retry-fired calls. No additional locking required.
/// <para/>
/// Retries are dispatched as <see cref="ReconcileFromLocalInput"/> against the failed file, so retry logic does not
/// duplicate state-dispatch rules.
/// </summary>
internal sealed class RetryQueue(ILogger<RetryQueue> logger, TimeProvider timeProvider)
{
    private static readonly TimeSpan BaseInterval = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan MaxInterval = TimeSpan.FromMinutes(5);

    private const double Multiplier = 2.0;
    private const double MaxJitterFraction = 0.25;

    /// <summary>
    /// After this many retries against the same <see cref="FileId"/>, <see cref="Enqueue"/> removes
    /// the entry and returns <c>false</c> instead of scheduling another retry. The count grows only
    /// when a retry is requested after the previous one has fired; requests made while a retry is
    /// still pending are coalesced. Only <see cref="MarkResolved"/> (or <see cref="Clear"/>) resets
    /// the per-file state.
    /// </summary>
    internal const int MaxRetries = 10;

    private readonly ILogger<RetryQueue> _logger = logger;
    private readonly TimeProvider _timeProvider = timeProvider;
    private readonly ConcurrentDictionary<FileId, RetryEntry> _entries = new();
    private readonly Random _jitterRandom = new();

    /// <summary>
    /// Gets the current number of entries in the queue (including retries that have fired but are not yet resolved).
    /// </summary>
    public int Count => _entries.Count;

    /// <summary>
    /// Returns <c>true</c> when at least one entry in the queue has a retry timer that will fire
    /// within <paramref name="threshold"/>.
    /// </summary>
    public bool HasImminentRetries(TimeSpan threshold)
    {
        foreach (var entry in _entries.Values)
        {
            if (entry.IsImminent(_timeProvider, threshold))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Enqueues a retry for the given file. If a retry is already pending (its timer has not fired yet)
    /// for the same <see cref="FileId"/>, the request is <i>coalesced</i> into it: the existing timer
    /// and <see cref="RetryEntry.RetryCount"/> are left intact and <c>true</c> is returned.
    /// If the previous retry has already fired, a new entry with an incremented retry count is scheduled.
    /// <para/>
    /// <paramref name="minDelay"/> is an optional floor on the computed backoff.
    /// </summary>
    /// <param name="fileId">The file to retry. This key is used for both dedup and file resolution at retry time.</param>
    /// <param name="requestor">Operation requestor for enqueuing the retry operation.</param>
    /// <param name="minDelay">Optional floor on the computed backoff. If null, the standard backoff is used unchanged.</param>
    /// <returns><c>true</c> when a retry is queued (either a fresh timer or a coalesce into
    /// an existing pending retry), <c>false</c> when <see cref="MaxRetries"/> has been
    /// exhausted and the operation should fail instead.</returns>
    public bool Enqueue(FileId fileId, IOperationRequestor requestor, TimeSpan? minDelay = null)
    {
        // Use AddOrUpdate so a concurrent Enqueue for the same fileId merges into the pending
        // entry instead of clobbering it. The callbacks record whether the call was coalesced.
        bool wasCoalesced = false;
        // The factories may run more than once under contention; the wasCoalesced value from the
        // last run reflects the value that was actually stored.
        var result = _entries.AddOrUpdate(
            fileId,
            addValueFactory: _ =>
            {
                wasCoalesced = false;
                // A new entry has no timer scheduled yet, so HasFired is false and IsImminent
                // ignores it until ScheduleTimer runs below.
                return new RetryEntry(fileId, retryCount: 1);
            },
            updateValueFactory: (_, existing) =>
            {
                // A timer has been scheduled but has not yet fired. Merge into it: the first
                // retry's state is authoritative, and bumping RetryCount here would silently
                // consume a second slot of the MaxRetries budget for what is really the same
                // logical retry (the prior one had not dispatched yet).
                if (!existing.HasFired)
                {
                    wasCoalesced = true;
                    return existing;
                }

                // Previous retry already fired — cancel its timer and bump the budget.
                wasCoalesced = false;
                existing.CancelTimer();
                // The new entry replaces the fired one; the old entry is not reused, so its fired
                // flag does not carry over.
                return new RetryEntry(fileId, existing.RetryCount + 1);
            });
        var isNewCoalesce = wasCoalesced;

        if (isNewCoalesce)
        {
            _logger.LogInformation("[RETRY] Concurrent retry already pending for `{FileId}` at #{RetryCount} — coalescing", fileId, result.RetryCount);
            return true;
        }

        // Counts 1 to 10 are scheduled. The 11th request after fires removes the entry and returns
        // false.
        if (result.RetryCount > MaxRetries)
        {
            // Budget exhausted — escalate rather than doing another backoff spin.
            _entries.TryRemove(fileId, out _);
            _logger.LogWarning("[RETRY] Max retries ({MaxRetries}) exceeded for `{FileId}`, escalating to Failed", MaxRetries, fileId);
            return false;
        }

        // Honour the caller's minimum delay, if any.
        var delay = ComputeBackoff(result.RetryCount);
        // The floor can only lengthen the delay, never shorten it: computed 2.3s with minDelay 10s
        // gives 10s.
        if (minDelay is { } floor && delay < floor)
        {
            delay = floor;
        }

        _logger.LogInformation("[RETRY] Enqueuing retry #{RetryCount} for `{FileId}` in {Delay:F1}s", result.RetryCount, fileId, delay.TotalSeconds);

        // The timer is scheduled after AddOrUpdate returns and outside it, so factory retries
        // under contention never create stray timers.
        result.ScheduleTimer(_timeProvider, delay, () => OnRetryFired(fileId, requestor));

        return true;
    }

    /// <summary>
    /// Removes the pending retry for <paramref name="fileId"/> and cancels its timer, provided
    /// the timer has not fired yet, so the caller can dispatch the operation immediately.
    /// </summary>
    /// <returns><c>true</c> when a pending timer was cancelled; <c>false</c> when no entry
    /// was present or its callback had already fired. A queued retry that already fired
    /// owns the next dispatch cycle and must not be converted into a second immediate run.</returns>
    public bool TryNudge(FileId fileId)
    {
        // Reading and then removing are two steps, so the entry may be replaced between them. The
        // TryRemove below is the real claim.
        if (!_entries.TryGetValue(fileId, out var existingEntry) || existingEntry.HasFired)
        {
            return false;
        }

        // Another thread may have removed the entry in the meantime.
        if (!_entries.TryRemove(fileId, out var entry))
        {
            return false;
        }

        entry.CancelTimer();
        _logger.LogDebug("[RETRY] Nudged pending retry for `{FileId}` (was at retry #{RetryCount})", fileId, entry.RetryCount);
        return true;
    }

    /// <summary>
    /// Cancels any pending retry for the given <see cref="FileId"/> — called when an
    /// operation succeeds after a retry so the queue doesn't fire a redundant retry
    /// against a file that already reconciled cleanly.
    /// </summary>
    public void MarkResolved(FileId fileId)
    {
        if (_entries.TryRemove(fileId, out var entry))
        {
            entry.CancelTimer();
        }
    }

    /// <summary>
    /// Cancels every pending retry and clears the queue.
    /// </summary>
    public void Clear()
    {
        foreach (var entry in _entries.Values)
        {
            entry.CancelTimer();
        }

        _entries.Clear();
    }

    /// <summary>
    /// Fires when the retry timer elapses. Marks the entry as fired and requests
    /// <see cref="ReconcileFromLocalInput"/> against the file through the same requestor
    /// that first attempts use, so retry routing stays consistent with first-attempt routing.
    /// </summary>
    private void OnRetryFired(FileId fileId, IOperationRequestor requestor)
    {
        // A missing entry means it was resolved, nudged or cleared after the timer was scheduled,
        // so nothing is dispatched.
        if (!_entries.TryGetValue(fileId, out var entry))
        {
            return;
        }

        // Marked before the request is made, so any Enqueue during or after dispatch counts as a
        // new retry instead of coalescing.
        entry.MarkFired();

        _logger.LogDebug("[RETRY] Retry timer fired for `{FileId}`, dispatching ReconcileFromLocal", fileId);
        requestor.RequestSpecificOperation(new ReconcileFromLocalInput
        {
            FileId = fileId,
            Reason = "Retry",
        });

        // Keep the entry visible while the retry operation runs. This closes a race where another
        // ordinary reconcile request can arrive in the narrow gap between timer fire and operation
        // start; Enqueue relies on HasFired (rather than entry removal) to identify that in-flight
        // retry and coalesce with it instead of creating a duplicate pair of retries.
    }

    private TimeSpan ComputeBackoff(int retryCount)
    {
        // retryCount starts at 1 for the first retry. First retry → ~2s, then doubling up to 5min max.
        var baseSeconds = BaseInterval.TotalSeconds * Math.Pow(Multiplier, retryCount - 1);
        var capSeconds = Math.Min(baseSeconds, MaxInterval.TotalSeconds);

        // Add up to 25% jitter to spread retries out
        var jitter = _jitterRandom.NextDouble() * MaxJitterFraction * capSeconds;
        return TimeSpan.FromSeconds(capSeconds + jitter);
    }
}

internal sealed class RetryEntry(FileId fileId, int retryCount)
{
    private ITimer? _timer;
    private bool _hasFired;

    // Monotonic timestamp of scheduling, so IsImminent measures elapsed time through the TimeProvider.
    private long _scheduledTimestamp;
    private TimeSpan _delay;
    private bool _scheduled;

    public FileId FileId { get; } = fileId;
    public int RetryCount { get; } = retryCount;
    public bool HasFired => _hasFired;

    public void ScheduleTimer(TimeProvider timeProvider, TimeSpan delay, Action callback)
    {
        _scheduledTimestamp = timeProvider.GetTimestamp();
        _delay = delay;
        _scheduled = true;
        _timer = timeProvider.CreateTimer(
            static (state) => ((Action)state!).Invoke(),
            callback,
            delay,
            Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Returns <c>true</c> when the retry timer is scheduled to fire within
    /// <paramref name="threshold"/> of the current time (time remaining ≤ threshold).
    /// </summary>
    public bool IsImminent(TimeProvider timeProvider, TimeSpan threshold)
    {
        if (!_scheduled)
        {
            return false;
        }

        var elapsed = timeProvider.GetElapsedTime(_scheduledTimestamp);
        // Goes negative once the delay has passed, so an entry that is overdue or already fired
        // still counts as imminent for any threshold that is zero or greater.
        return _delay - elapsed <= threshold;
    }

    /// <summary>
    /// Marks the retry as having fired so a subsequent <see cref="RetryQueue.Enqueue"/> call
    /// bumps <see cref="RetryCount"/> rather than coalescing into this entry.
    /// Paired with <see cref="ScheduleTimer"/> — called from the timer callback.
    /// </summary>
    public void MarkFired() => _hasFired = true;

    public void CancelTimer()
    {
        // Disposing stops future callbacks, but a callback that has already started still runs;
        // OnRetryFired's lookup keeps a removed entry from dispatching.
        _timer?.Dispose();
        _timer = null;
    }
}
