using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Tracks consecutive hydration failures per file and applies backoff.
/// Prevents infinite retry storms when the backend rejects a download
/// (e.g., 404 due to stale sequence).
/// </summary>
internal sealed class HydrateFailureThrottle {
  /// <summary>
  /// The backoff grows exponentially from this base, capped at an hour.
  /// </summary>
  private static readonly TimeSpan BaseDelay = TimeSpan.FromMinutes(1);

  private static readonly TimeSpan MaxDelay = TimeSpan.FromHours(1);

  private readonly TimeProvider _timeProvider;
  private readonly ILogger<HydrateFailureThrottle> _logger;
  private readonly ConcurrentDictionary<FileId, Entry> _entries = new();

  public HydrateFailureThrottle(
    TimeProvider timeProvider,
    ILogger<HydrateFailureThrottle> logger) {
    _timeProvider = timeProvider;
    _logger = logger;
  }

  /// <summary>Records a hydration failure for the given file at the given version.</summary>
  /// <returns>True when the backoff for the file has reached its cap.</returns>
  public bool RecordFailure(FileId fileId, long sequence) {
    // A failure at a new sequence restarts the count at one, so backoff built up for an older
    // version does not carry over.
    Entry entry = _entries.AddOrUpdate(
      fileId,
      _ => new Entry(sequence, 1, _timeProvider.GetTimestamp()),
      (_, existing) => existing.Sequence == sequence
        ? existing with { FailureCount = existing.FailureCount + 1, FailedAtTimestamp = _timeProvider.GetTimestamp() }
        : new Entry(sequence, 1, _timeProvider.GetTimestamp()));

    TimeSpan delay = Backoff(entry.FailureCount);
    // The first failure is retried at once and not logged; backoff and logging start from the
    // second.
    if (entry.FailureCount >= 2)
      _logger.LogInformation(
        "Hydration of `{FileId}` failed {FailureCount} times for sequence {Sequence}, backing off for {Delay}",
        fileId,
        entry.FailureCount,
        sequence,
        delay);
    // True from the eighth failure at the same sequence on, when the delay first reaches the cap.
    return delay >= MaxDelay;
  }

  /// <summary>Whether the file is currently in a backoff window.</summary>
  public bool IsThrottled(FileId fileId, long sequence) {
    // A different sequence means a newer version, which is never throttled by the old failures.
    if (!_entries.TryGetValue(fileId, out Entry entry) || entry.Sequence != sequence)
      return false;

    if (entry.FailureCount < 2)
      return false;

    // Measured from the latest failure, so each new failure restarts the window.
    return _timeProvider.GetElapsedTime(entry.FailedAtTimestamp) < Backoff(entry.FailureCount);
  }

  /// <summary>Clears retry tracking for a file. Called on success.</summary>
  public void Clear(FileId fileId) {
    if (_entries.TryRemove(fileId, out Entry entry) && entry.FailureCount >= 2)
      _logger.LogInformation("Hydration of `{FileId}` succeeded after {FailureCount} failed attempts", fileId, entry.FailureCount);
  }

  /// <summary>
  /// Exponent is failureCount − 2, capped at 6: 2 failures give 1 min, 3 give 2 min, 4 give 4 min,
  /// and 8 or more give 64 min, clamped to the one hour cap.
  /// </summary>
  private static TimeSpan Backoff(int failureCount)
    => TimeSpan.FromTicks(Math.Min(
      (long)(BaseDelay.Ticks * Math.Pow(2, Math.Min(failureCount - 2, 6))),
      MaxDelay.Ticks));

  private readonly record struct Entry(long Sequence, int FailureCount, long FailedAtTimestamp);
}
