using System.Collections.Concurrent;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Tumbling-window live-lock detector. Tracks per-<see cref="FileId"/> dispatch frequency and
/// trips when an item is dispatched ≥ <see cref="Threshold"/> times within <see cref="Window"/>.
/// Once tripped, the flag clears on the first dispatch that lands a full window after the trip,
/// or when a gap longer than the window starts a fresh bucket. Clearing the flag keeps the
/// count, so a spin that is still going re-trips on its next dispatch.
/// </summary>
internal sealed class OperationSpinDetector : IOperationSpinDetector
{
    /// <summary>
    /// Window and Threshold together fix the trip rate: 100 dispatches of one item within 5
    /// seconds trip it, roughly 20 a second sustained.
    /// </summary>
    internal static readonly TimeSpan Window = TimeSpan.FromSeconds(5);
    internal const int Threshold = 100;

    private readonly IExceptionHandler<OperationSpinDetector> _exceptionHandler;
    private readonly TimeProvider _timeProvider;

    private readonly ConcurrentDictionary<FileId, Entry> _entries = new();
    private long _lastSweepTicks;
    private int _tripCount;

    public OperationSpinDetector(IExceptionHandler<OperationSpinDetector> exceptionHandler, TimeProvider timeProvider)
    {
        _exceptionHandler = exceptionHandler;
        _timeProvider = timeProvider;
    }

    public bool Track(FileId fileId)
    {
        DateTime now = _timeProvider.GetUtcNow().UtcDateTime;
        SweepExpired(now);

        Entry updated = _entries.AddOrUpdate(
            fileId,
            _ => new Entry(Count: 1, LastSeen: now, Tripped: false, TrippedAt: default, WindowStart: now),
            (_, existing) =>
            {
                // A gap > Window, or an untripped bucket older than Window, starts a fresh bucket.
                if (now - existing.LastSeen > Window || (!existing.Tripped && now - existing.WindowStart > Window))
                    return new Entry(Count: 1, LastSeen: now, Tripped: false, TrippedAt: default, WindowStart: now);

                if (existing.Tripped && now - existing.TrippedAt >= Window)
                {
                    // Tripped at least a whole window ago: clear the flag. The count is kept,
                    // so a spin that is still going re-trips on its next dispatch.
                    return existing with { LastSeen = now, Tripped = false, TrippedAt = default, WindowStart = now };
                }

                int newCount = existing.Count + 1;
                // Once tripped, the flag holds until the clear rule above fires, even though the
                // count keeps growing.
                bool nowTripped = existing.Tripped || newCount >= Threshold;

                // TrippedAt stays anchored at the first trip while the flag is set, so the
                // flag is cleared one window after it was raised.
                return existing with
                {
                    Count = newCount,
                    LastSeen = now,
                    Tripped = nowTripped,
                    TrippedAt = existing.Tripped ? existing.TrippedAt : now,
                };
            });

        // Count equals Threshold only on the dispatch that first crosses it, so the error is
        // raised once per spin; later tripped dispatches push the count past 100 and stay quiet.
        if (updated.Tripped && updated.Count == Threshold)
        {
            Interlocked.Increment(ref _tripCount);
            _exceptionHandler.HandleAsError(new OperationSpinException(
                $"Live-lock detected for `{fileId}`: {Threshold} dispatch requests in < {Window.TotalSeconds}s. " +
                "Forcing backoff via RetryQueue. This almost always indicates a bug — an operation is " +
                "re-dispatching without committing to RetryLater."));
        }

        return updated.Tripped;
    }

    public bool IsSpinning(FileId fileId)
    {
        // A tripped entry whose last dispatch is older than a window reads as not spinning, even
        // before the sweep removes it.
        return _entries.TryGetValue(fileId, out Entry entry)
            && entry.Tripped
            && _timeProvider.GetUtcNow().UtcDateTime - entry.LastSeen <= Window;
    }

    public int TripCount => _tripCount;

    internal int TrackedCount => _entries.Count;

    public void Clear()
    {
        // Clearing entries and zeroing the trip count are two separate steps, so a concurrent
        // Track can land between them.
        _entries.Clear();
        Interlocked.Exchange(ref _tripCount, 0);
    }

    private void SweepExpired(DateTime now)
    {
        // CAS a sweep-due timestamp so only one caller per window pays the full-collection
        // scan; everyone else degrades to a cheap timestamp read.
        long lastSweep = Interlocked.Read(ref _lastSweepTicks);

        // With _lastSweepTicks starting at zero, the first Track call always sweeps.
        if (now.Ticks - lastSweep < Window.Ticks) return;

        // Losing the exchange means another caller moved the timestamp first and is sweeping; this
        // caller returns without scanning.
        if (Interlocked.CompareExchange(ref _lastSweepTicks, now.Ticks, lastSweep) != lastSweep)
            return;

        foreach (KeyValuePair<FileId, Entry> kvp in _entries)
        {
            // Enumerating a ConcurrentDictionary while removing is allowed; the pair overload
            // removes only if the value is unchanged, so an entry refreshed by a concurrent Track
            // is kept.
            if (now - kvp.Value.LastSeen > Window)
                _entries.TryRemove(kvp);
        }
    }

    private readonly record struct Entry(int Count, DateTime LastSeen, bool Tripped, DateTime TrippedAt, DateTime WindowStart);
}
