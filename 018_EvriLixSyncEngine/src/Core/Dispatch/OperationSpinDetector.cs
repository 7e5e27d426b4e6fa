using System;
using System.Collections.Concurrent;
using System.Threading;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;

namespace EvriLix.SyncEngine.Core.Dispatch;

/// <summary>
/// Default <see cref="IOperationSpinDetector"/> implementation. Maintains a per-<see cref="FileId"/>
/// sliding-ish window keyed by UTC timestamps. The window slides on every call past
/// <see cref="Window"/>, re-anchoring <c>WindowStart</c> to the current call.
/// <para/>
/// Thread-safety: entries are stored in a <see cref="ConcurrentDictionary{TKey,TValue}"/> and the
/// trip counter uses <see cref="Interlocked"/>. Multiple threads can call <see cref="Track"/> for
/// the same fileId concurrently; the furthest-along count wins and only one will observe the
/// exact <see cref="Threshold"/> value so the <see cref="OperationSpinException"/> fires exactly
/// once per spin window.
/// </summary>
internal sealed class OperationSpinDetector(IExceptionHandler<OperationSpinDetector> exceptionHandler, TimeProvider timeProvider) : IOperationSpinDetector
{
    /// <summary>
    /// Example: 100 Track calls for one file within 5s trip the detector. The 100th call is the one
    /// that reports.
    /// </summary>
    internal const int Threshold = 100;
    internal static readonly TimeSpan Window = TimeSpan.FromSeconds(5);

    private readonly ConcurrentDictionary<FileId, Entry> _entries = new();
    private int _tripCount;

    public bool Track(FileId fileId)
    {
        var now = timeProvider.GetUtcNow().UtcDateTime;
        var entry = _entries.AddOrUpdate(
            fileId,
            addValueFactory: _ => new Entry(Count: 1, WindowStart: now, Tripped: false),
            updateValueFactory: (_, existing) =>
            {
                // Slide the window: if the last window has aged out, start fresh.
                if (now - existing.WindowStart > Window)
                {
                    return new Entry(Count: 1, WindowStart: now, Tripped: false);
                }

                int nextCount = existing.Count + 1;
                // Stay tripped across the rest of the window — callers reading IsSpinning within
                // the window should see the signal persist, not reset to false on every track call.
                bool nextTripped = existing.Tripped || nextCount >= Threshold;
                return existing with { Count = nextCount, Tripped = nextTripped };
            });

        // Only the entry whose count equals Threshold reports, so calls 101 and later in the same
        // window return false even though Tripped stays set.
        bool isSpinning = entry.Tripped && entry.Count == Threshold;
        if (isSpinning)
        {
            // Fires exactly once per spin window: only the call that lands on exactly Threshold
            // observes the edge.
            Interlocked.Increment(ref _tripCount);
            exceptionHandler.HandleAsError(new OperationSpinException(
                $"Live-lock detected for `{fileId}`: {Threshold} dispatch requests in < {Window.TotalSeconds}s. " +
                "Forcing backoff via RetryQueue. This almost always indicates a bug — an operation is re-dispatching without committing to RetryLater."));
        }

        return isSpinning;
    }

    public bool IsSpinning(FileId fileId)
    {
        if (!_entries.TryGetValue(fileId, out var entry))
        {
            return false;
        }

        if (!entry.Tripped)
        {
            return false;
        }

        // Still in window → sticky signal. Window expired → false; the entry is reset on the
        // next Track call via the age-out branch.
        return timeProvider.GetUtcNow().UtcDateTime - entry.WindowStart <= Window;
    }

    public int TripCount => _tripCount;

    public void Clear()
    {
        _entries.Clear();
        // Clears the entries and then resets the count; a Track call running at the same time may
        // still add an entry or count a trip afterwards.
        Interlocked.Exchange(ref _tripCount, 0);
    }

    private readonly record struct Entry(int Count, DateTime WindowStart, bool Tripped);
}
