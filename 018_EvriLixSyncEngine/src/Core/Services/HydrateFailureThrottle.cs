/*
 * Tracks repeated hydration failures per file so callers can back off instead of retrying at once.
 * RecordFailure counts failures per FileId and sequence, starting over at one when a new sequence
 * arrives. IsThrottled reports whether the latest failure is still within the backoff window, and
 * Clear drops the entry after a success.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Services;

internal sealed class HydrateFailureThrottle(
    TimeProvider timeProvider,
    ILogger<HydrateFailureThrottle> logger)
{
    private readonly ConcurrentDictionary<FileId, Entry> _entries = new();

    private static readonly TimeSpan BaseDelay = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan MaxDelay = TimeSpan.FromHours(1);

    public void RecordFailure(FileId fileId, long sequence)
    {
        var entry = _entries.AddOrUpdate(
            fileId,
            _ => new Entry(sequence, 1, timeProvider.GetTimestamp()),
            (_, existing) =>
            {
                // A different sequence starts a fresh count at one instead of carrying the old
                // count over.
                if (existing.Sequence != sequence)
                {
                    return new Entry(sequence, 1, timeProvider.GetTimestamp());
                }

                return existing with
                {
                    FailureCount = existing.FailureCount + 1,
                    FailedAtTimestamp = timeProvider.GetTimestamp(),
                };
            });

        if (entry.FailureCount >= 2)
        {
            logger.LogInformation(
                "Hydration of `{FileId}` failed {FailureCount} times for sequence {Sequence}, backing off for {Delay}",
                fileId,
                entry.FailureCount,
                sequence,
                Backoff(entry.FailureCount));
        }
    }

    public bool IsThrottled(FileId fileId, long sequence)
    {
        if (!_entries.TryGetValue(fileId, out var entry) || entry.Sequence != sequence)
        {
            return false;
        }

        // A single failure never throttles; backoff starts at the second failure for the same
        // sequence.
        if (entry.FailureCount < 2)
        {
            return false;
        }

        var delay = Backoff(entry.FailureCount);
        var now = timeProvider.GetTimestamp();
        // The file stays throttled while less time than the backoff has passed since its most
        // recent failure, measured with the injected TimeProvider.
        return timeProvider.GetElapsedTime(entry.FailedAtTimestamp, now) < delay;
    }

    public void Clear(FileId fileId)
    {
        if (_entries.TryRemove(fileId, out var entry) && entry.FailureCount >= 2)
        {
            logger.LogInformation(
                "Hydration of `{FileId}` succeeded after {FailureCount} failed attempts",
                fileId,
                entry.FailureCount);
        }
    }

    private static TimeSpan Backoff(int failureCount)
    {
        // failureCount >= 2 when backoff is applied; 1 failure => no backoff
        var exponent = Math.Min(failureCount - 2, 6);
        var delay = BaseDelay * Math.Pow(2, exponent);
        return delay > MaxDelay ? MaxDelay : delay;
    }

    private readonly record struct Entry(long Sequence, int FailureCount, long FailedAtTimestamp);
}
