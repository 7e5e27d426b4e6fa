/*
 * Wraps a journal node operations target so every forwarded call is timed and aggregated per
 * method name. Methods returning a Task are timed around the target call itself. Methods returning
 * an operation object get a copy whose Operation delegate is timed, so only running that delegate
 * counts, not building the object. Each finished call, including failures, feeds a per-name Stats
 * held in a concurrent dictionary. A timer drains every Stats once a minute and logs the non-empty
 * ones, and Dispose stops the timer and logs one last report.
 */
using Microsoft.Extensions.Logging;

namespace EvriLix.V4;

/// <summary>
/// Decorator that wraps <see cref="Shared.Contracts.IRalveRiaJournalNodeOperations"/>
/// with timing, accumulating per-method statistics (calls, total, min, mean, max
/// and deviation) and logging them periodically.
/// </summary>
internal sealed class RalveRiaJournalNodeOperationsTimer : Shared.Contracts.IRalveRiaJournalNodeOperations, IDisposable
{
    /// <summary>
    /// Used both as the timer's first due time and its repeat period, and printed in the report
    /// header even though a report from Dispose may cover a shorter span.
    /// </summary>
    static readonly TimeSpan ReportInterval = TimeSpan.FromSeconds(60);

    readonly Shared.Contracts.IRalveRiaJournalNodeOperations _target;
    readonly ILogger<RalveRiaJournalNodeOperationsTimer> _logger;
    readonly Timer _reportTimer;

    /// <summary>
    /// Keys are the nameof strings passed to Timed; entries are added on first use and never
    /// removed, only zeroed in place by Report.
    /// </summary>
    readonly System.Collections.Concurrent.ConcurrentDictionary<string, Stats> _stats = new();

    public RalveRiaJournalNodeOperationsTimer(
        Shared.Contracts.IRalveRiaJournalNodeOperations target,
        ILogger<RalveRiaJournalNodeOperationsTimer> logger
    )
    {
        _target = target;
        _logger = logger;
        // The callback runs on a thread-pool thread, so Report can overlap Record calls; the lock
        // inside each Stats keeps that consistent.
        _reportTimer = new Timer(_ => Report(), null, ReportInterval, ReportInterval);
    }

    /// <summary>
    /// The target's AddNode runs right away to build its operation; only the wrapped Operation
    /// delegate is timed later.
    /// </summary>
    public Shared.Data.RalveRiaOperation<Shared.Data.Node> AddNode(
        Shared.Data.NodeDestination nodeDestination,
        Shared.Data.FileContent fileContent,
        System.Threading.CancellationToken cancellationToken = default
    )
        => Timed(nameof(AddNode), _target.AddNode(nodeDestination, fileContent, cancellationToken));

    public Shared.Data.RalveRiaOperation<Shared.Data.Node> UpdateNode(
        Shared.Data.NodeReference nodeReference,
        Shared.Data.NodeDestination nodeDestination,
        Shared.Data.FileContent fileContent,
        System.Threading.CancellationToken cancellationToken = default
    )
        => Timed(nameof(UpdateNode), _target.UpdateNode(nodeReference, nodeDestination, fileContent, cancellationToken));

    public Shared.Data.RalveRiaOperation DownloadContent(
        Shared.Data.NodeReference nodeReference,
        System.IO.Stream stream,
        System.Threading.CancellationToken cancellationToken = default
    )
        => Timed(nameof(DownloadContent), _target.DownloadContent(nodeReference, stream, cancellationToken));

    public Shared.Data.RalveRiaOperation<IEnumerable<Task<Shared.Data.RalveRiaThumbnail>>> DownloadThumbnails(
        List<Shared.Data.NodeReference> references,
        System.Threading.CancellationToken cancellationToken = default
    )
        => Timed(nameof(DownloadThumbnails), _target.DownloadThumbnails(references, cancellationToken));

    public Shared.Data.RalveRiaOperation<Shared.Data.TracedNode> TraceNodeRaw(
        Guid journalId,
        Guid nodeId,
        System.Threading.CancellationToken cancellationToken
    )
        => Timed(nameof(TraceNodeRaw), _target.TraceNodeRaw(journalId, nodeId, cancellationToken));

    public Shared.Data.RalveRiaOperation<Shared.Data.Node> RecoverHardDeletedNodes(
        System.Threading.CancellationToken cancellationToken = default
    )
        => Timed(nameof(RecoverHardDeletedNodes), _target.RecoverHardDeletedNodes(cancellationToken));

    public Shared.Data.RalveRiaOperation<Shared.Data.Node> RecoverPreviousVersions(
        Shared.Data.NodeReference node,
        System.Threading.CancellationToken cancellationToken = default
    )
        => Timed(nameof(RecoverPreviousVersions), _target.RecoverPreviousVersions(node, cancellationToken));

    /// <summary>
    /// The lambda defers the target call into Timed, so its synchronous part, and any exception it
    /// throws synchronously, is inside the measured and recorded span.
    /// </summary>
    public Task<Shared.Data.Node[]> ListNodesRaw(Guid journalId, Guid parentId)
        => Timed(nameof(ListNodesRaw), () => _target.ListNodesRaw(journalId, parentId));

    public Task<Shared.Data.Node> FindNodeRaw(Guid journalId, Guid nodeId)
        => Timed(nameof(FindNodeRaw), () => _target.FindNodeRaw(journalId, nodeId));

    public Task<Shared.Data.Node[]> FindNodesByNameRaw(Guid journalId, string nodeName, Guid parentId)
        => Timed(nameof(FindNodesByNameRaw), () => _target.FindNodesByNameRaw(journalId, nodeName, parentId));

    public Task<Shared.Data.Node[]> GetNodeAncestorsRaw(Guid journalId, Guid nodeId)
        => Timed(nameof(GetNodeAncestorsRaw), () => _target.GetNodeAncestorsRaw(journalId, nodeId));

    public Task ForceRefreshLocalState(System.Threading.CancellationToken cancellationToken = default)
        => Timed(nameof(ForceRefreshLocalState), () => _target.ForceRefreshLocalState(cancellationToken));

    public Task MarkNode(
        Shared.Data.NodeReference nodeReference,
        Shared.Data.LocalNodeInfo localNodeInfo,
        string? localName = null
    )
        => Timed(nameof(MarkNode), () => _target.MarkNode(nodeReference, localNodeInfo, localName));

    public Task MarkMountedNode(
        Shared.Data.NodeReference mountReference,
        Shared.Data.NodeReference mountedRootReference,
        Shared.Data.LocalNodeInfo localNodeInfo,
        string? localName = null
    )
        => Timed(nameof(MarkMountedNode), () => _target.MarkMountedNode(mountReference, mountedRootReference, localNodeInfo, localName));
    public Task UnmarkNode(Shared.Data.NodeReference nodeReference) => Timed(nameof(UnmarkNode), () => _target.UnmarkNode(nodeReference));

    public Task<Shared.Data.Node> FindMarkedNodeRaw(Guid journalId, Guid nodeId)
        => Timed(nameof(FindMarkedNodeRaw), () => _target.FindMarkedNodeRaw(journalId, nodeId));

    public Task<Shared.Data.Node[]> GetNodeMarkedAncestorsRaw(Guid journalId, Guid nodeId)
        => Timed(nameof(GetNodeMarkedAncestorsRaw), () => _target.GetNodeMarkedAncestorsRaw(journalId, nodeId));

    public Task<Shared.Data.ContentHash> GetContentHash(Shared.Data.NodeReference nodeReference)
        => Timed(nameof(GetContentHash), () => _target.GetContentHash(nodeReference));

    public Task ResetLocalMarks() => Timed(nameof(ResetLocalMarks), () => _target.ResetLocalMarks());

    public void Dispose()
    {
        // The timer is disposed before the final Report, so that call flushes whatever was
        // recorded since the last tick.
        _reportTimer.Dispose();
        Report();
    }

    /// <summary>
    /// Wraps an <see cref="Shared.Data.RalveRiaOperation{T}"/> so the time of
    /// the async operation itself is recorded. Only the
    /// <see cref="Shared.Data.RalveRiaOperation{T}.Operation"/> is timed — the
    /// provided <see cref="Shared.Data.RalveRiaOperation{T}.Progress"/> subject
    /// is passed through untouched.
    /// </summary>
    Shared.Data.RalveRiaOperation<T> Timed<T>(string name, Shared.Data.RalveRiaOperation<T> operation)
    {
        // The original delegate is captured first so the new delegate calls it and not itself;
        // each invocation of the returned Operation is measured and counted as a separate call.
        var inner = operation.Operation;
        return new Shared.Data.RalveRiaOperation<T>
        {
            Operation = () => Timed(name, inner),
            Progress = operation.Progress
        };
    }

    /// <inheritdoc cref="Timed{T}(string, Shared.Data.RalveRiaOperation{T})"/>
    Shared.Data.RalveRiaOperation Timed(string name, Shared.Data.RalveRiaOperation operation)
    {
        // Same wrapping as the generic overload, for operations that produce no value.
        var inner = operation.Operation;
        return new Shared.Data.RalveRiaOperation
        {
            Operation = () => Timed(name, inner),
            Progress = operation.Progress
        };
    }

    async Task<T> Timed<T>(string name, Func<Task<T>> call)
    {
        // A raw timestamp paired with GetElapsedTime measures the span without allocating a
        // Stopwatch object.
        var start = System.Diagnostics.Stopwatch.GetTimestamp();
        try
        {
            return await call().ConfigureAwait(false);
        }
        finally
        {
            // Recording in finally means faulted and cancelled calls are counted alongside
            // successful ones.
            Record(name, System.Diagnostics.Stopwatch.GetElapsedTime(start));
        }
    }

    async Task Timed(string name, Func<Task> call)
    {
        var start = System.Diagnostics.Stopwatch.GetTimestamp();
        try
        {
            await call().ConfigureAwait(false);
        }
        finally
        {
            Record(name, System.Diagnostics.Stopwatch.GetElapsedTime(start));
        }
    }

    /// <summary>
    /// Under contention GetOrAdd may build more than one Stats, but only the stored instance is
    /// returned, so every Add lands on the same accumulator.
    /// </summary>
    void Record(string name, TimeSpan elapsed) =>
        _stats.GetOrAdd(name, _ => new Stats()).Add(elapsed);

    void Report()
    {
        // TakeAndReset runs on every entry before filtering, so each report zeroes all counters;
        // idle entries return a zero Count and are dropped. Lines are sorted by total time, e.g.
        // durations 10, 15, 20 ms give "3 calls, 45ms total | min 10.0 / mean 15.0 ± 5.0 / max
        // 20.0 ms".
        var lines = _stats
            .Select(pair => (Name: pair.Key, Snapshot: pair.Value.TakeAndReset()))
            .Where(entry => entry.Snapshot.Count > 0)
            .OrderByDescending(entry => entry.Snapshot.TotalMs)
            .Select(entry =>
                $"{entry.Name}: {entry.Snapshot.Count} calls, {entry.Snapshot.TotalMs:F0}ms total | "
                    + $"min {entry.Snapshot.MinMs:F1} / mean {entry.Snapshot.MeanMs:F1} "
                    + $"± {entry.Snapshot.SigmaMs:F1} / max {entry.Snapshot.MaxMs:F1} ms"
            )
            .ToArray();

        // Nothing is logged for an interval with no calls.
        if (lines.Length == 0)
        {
            return;
        }

        // All lines go out as one log entry joined by newlines.
        _logger.LogInformation(
            "[RALVERIA-TIMING] last {Seconds}s\n{Lines}",
            ReportInterval.TotalSeconds,
            string.Join("\n", lines)
        );
    }

    /// <summary>
    /// Point-in-time aggregate of the operations recorded in an interval,
    /// handed off in a single step by <see cref="Stats.TakeAndReset"/>.
    /// Deviations are in milliseconds.
    /// </summary>
    /// <param name="Count">Number of executions in the interval.</param>
    /// <param name="TotalMs">Summed duration of all executions, in milliseconds.</param>
    /// <param name="MinMs">Shortest execution duration, in milliseconds.</param>
    /// <param name="MaxMs">Longest execution duration, in milliseconds.</param>
    /// <param name="MeanMs">Arithmetic mean of the execution durations, in milliseconds.</param>
    /// <param name="SigmaMs">
    /// Sample standard deviation of the execution durations, in milliseconds.
    /// </param>
    internal readonly record struct Snapshot(
        long Count,
        double TotalMs,
        double MinMs,
        double MaxMs,
        double MeanMs,
        double SigmaMs
    );

    /// <summary>
    /// Thread-safe accumulator of execution count, total, min, max, mean and
    /// sample standard deviation (recorded as milliseconds) using Welford's
    /// method plus min/max tracking.
    /// </summary>
    private sealed class Stats
    {
        /// <summary>
        /// Held by both Add and TakeAndReset, so a snapshot never sees a half-applied Add.
        /// </summary>
        readonly Lock _gate = new();

        long _count;
        double _totalMs;
        double _minMs;
        double _maxMs;
        /// <summary>
        /// Running mean and running sum of squared deviations (Welford), updated together so the
        /// variance needs no stored samples.
        /// </summary>
        double _mean;
        double _m2;

        public void Add(TimeSpan elapsed)
        {
            var ms = elapsed.TotalMilliseconds;

            using var scope = _gate.EnterScope();
            _count++;
            _totalMs += ms;

            // The count check is required because _minMs is 0 after a reset; without it the
            // minimum would stay 0. Max needs no such check since a first positive duration
            // already exceeds 0.
            if (_count == 1 || ms < _minMs)
            {
                _minMs = ms;
            }
            if (ms > _maxMs)
            {
                _maxMs = ms;
            }

            // delta uses the old mean and the m2 term uses the new one. Tracing 10 then 20 ms: the
            // first gives mean 10 and m2 0, the second gives delta 10, mean 15 and m2 10×5 = 50,
            // so sigma = sqrt(50/1) ≈ 7.07.
            var delta = ms - _mean;
            _mean += delta / _count;
            _m2 += delta * (ms - _mean);
        }

        /// <summary>
        /// Returns the current totals and resets to zero so the next caller
        /// observes only the executions recorded after this point. The returned
        /// snapshot is an immutable value handed off to the caller under the
        /// gate, so the reset and read are a single atomic step.
        /// </summary>
        public Snapshot TakeAndReset()
        {
            using var scope = _gate.EnterScope();
            // An empty accumulator returns a zero Count, which Report filters out, and needs no
            // reset.
            if (_count == 0)
            {
                return default;
            }

            // Sample deviation divides m2 by count − 1; a single call yields 0 instead of dividing
            // by zero.
            var snapshot = new Snapshot(
                _count,
                _totalMs,
                _minMs,
                _maxMs,
                _mean,
                _count > 1 ? Math.Sqrt(_m2 / (_count - 1)) : 0
            );
            // Every field is cleared, min included, so the next interval's first Add starts fresh
            // values.
            _count = 0;
            _totalMs = 0;
            _minMs = 0;
            _maxMs = 0;
            _mean = 0;
            _m2 = 0;
            return snapshot;
        }
    }
}
