using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EvriLix.SyncEngine;

/// <summary>
/// The scale verdict's machine (files-on-demand.md 2.24): parks a deleted root's push verdict
/// while one delete burst plays out, then answers the whole burst at once — <c>Covered</c> for
/// a root that rides inside another parked root, <c>Ask</c> when the burst's node total clears
/// <see cref="AskThreshold"/>, <c>Push</c> otherwise.
/// </summary>
/// <remarks>
/// Settles a burst only once the window has gone quiet and the arrival source has nothing
/// pending. Past <see cref="MaxBurstSpan"/> since the first root, settles regardless: a source
/// that never goes quiet would otherwise hold every parked delete forever.
/// </remarks>
internal sealed class LargeDeleteGuard : ILargeDeleteGuard, IDisposable
{
    internal static readonly TimeSpan DefaultSettleWindow = TimeSpan.FromSeconds(7);
    internal static readonly TimeSpan MaxBurstSpan = TimeSpan.FromMinutes(3);
    internal const int AskThreshold = 100;

    private static readonly TimeSpan VerdictLifetime = TimeSpan.FromMinutes(5);

    private readonly IAppSettingsRepository _settings;
    private readonly IDeleteArrivalSource _arrivals;
    private readonly ISyncEngineOrchestrator _orchestrator;
    private readonly TimeProvider _timeProvider;
    private readonly TimeSpan _settleWindow;
    private readonly ILogger<LargeDeleteGuard> _logger;
    private readonly ITimer _timer;

    /// <summary>
    /// Held across a decision and across each park — including the blocked re-entries the
    /// waiting pipeline makes on the same <c>(FileId, batchVersion)</c> — so they interleave as
    /// whole decisions: a re-entry observes either no burst or a complete decided burst, never
    /// one mid-decision (files-on-demand.md 2.24).
    /// </summary>
    private readonly Lock _gate = new();
    private readonly Subject<FileId> _settled = new();

    /// <summary>Set when the first root of a burst parks, cleared when it decides.</summary>
    private Burst? _burst;

    /// <summary>Decided verdicts awaiting their roots' re-entry, stamped for the sweep.</summary>
    private readonly Dictionary<FileId, Verdict> _verdicts = [];

    public LargeDeleteGuard(
        IAppSettingsRepository settings,
        IDeleteArrivalSource arrivals,
        ISyncEngineOrchestrator orchestrator,
        TimeProvider timeProvider,
        TimeSpan settleWindow,
        ILogger<LargeDeleteGuard> logger)
    {
        _settings = settings;
        _arrivals = arrivals;
        _orchestrator = orchestrator;
        _timeProvider = timeProvider;
        _settleWindow = settleWindow;
        _logger = logger;

        _timer = timeProvider.CreateTimer(_ => Decide(), null,
            Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

    /// <inheritdoc />
    public Observable<FileId> Settled => _settled.AsObservable();

    /// <inheritdoc />
    public ScaleVerdict Evaluate(EvaluateDeleteRootInput input, FileId fileId, int nodesDestroyed)
    {
        // When confirmation is skipped, the root bypasses parking entirely and never joins a
        // burst.
        if (IsConfirmationSkipped())
            return ScaleVerdict.Push;

        var now = _timeProvider.GetTimestamp();
        using (_gate.EnterScope())
        {
            // A root re-entering after its burst decided takes its verdict once; the entry is
            // removed, so a later evaluation of the same id parks again.
            if (_verdicts.Remove(fileId, out var decided))
                return decided.Value;

            // The first park of a burst opens the dispatch scope, which stays held until
            // DecideLocked disposes it.
            _burst ??= StartBurst(now);
            _burst.Parked.Add(new ParkedRoot(fileId, input.Path, nodesDestroyed));

            // Compared against the timestamp taken before the lock, so time spent waiting on the
            // gate does not count toward the span.
            if (_timeProvider.GetElapsedTime(_burst.StartedAt, now) >= MaxBurstSpan)
            {
                // Even on the max-span path, this caller is answered Park; its verdict is picked
                // up on re-entry after Settled fires.
                DecideLocked(onMaxSpan: true);
                return ScaleVerdict.Park;
            }

            // Each new park re-arms the settle window.
            _timer.Change(_settleWindow, Timeout.InfiniteTimeSpan);
        }

        return ScaleVerdict.Park;
    }

    /// <remarks>
    /// An unavailable settings store reads as "not skipped".
    /// </remarks>
    private bool IsConfirmationSkipped()
    {
        try
        {
            return _settings.IsLargeDeleteConfirmationSkipped();
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    /// <remarks>
    /// Holds a dispatch gate until the burst decides.
    /// </remarks>
    private Burst StartBurst(long now) =>
        new() { StartedAt = now, Scope = _orchestrator.BeginDispatchScope() };

    /// <summary>The settle timer's callback — re-check under the lock, or decide.</summary>
    private void Decide()
    {
        using var _ = _gate.EnterScope();
        if (_burst is null)
            return;

        // Pending arrivals extend the settle window. The max span also bounds the extensions:
        // a steady drain, perpetually busy, must not hold a blocked delete forever.
        if (_arrivals.HasPendingArrivals && _timeProvider.GetElapsedTime(_burst.StartedAt) < MaxBurstSpan)
        {
            _timer.Change(_settleWindow, Timeout.InfiniteTimeSpan);
            return;
        }

        DecideLocked(onMaxSpan: false);
    }

    private void DecideLocked(bool onMaxSpan)
    {
        if (_burst is not { } burst)
            return;

        // Cleared first, so the next park after this decision starts a fresh burst with its own
        // dispatch scope.
        _burst = null;
        _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        // The sweep runs only when a burst decides; verdicts whose roots never re-enter are
        // dropped after VerdictLifetime.
        Sweep();

        // Paths compare case-insensitively, matching Windows file names; a path parked twice
        // collapses to one entry here.
        var recheckedPaths = new HashSet<string>(burst.Parked.Select(root => root.Path),
            StringComparer.OrdinalIgnoreCase);

        // A root under another parked root rides with its ancestor: it counts zero and is
        // answered Covered.
        var covered = new bool[burst.Parked.Count];
        var chargedTotal = 0;
        var foldedCount = 0;
        for (var i = 0; i < burst.Parked.Count; i++)
        {
            // Only strict ancestors are checked, so a root never covers itself. With parked C:\A
            // holding 80 nodes and C:\A\B holding 50, B is Covered and the total is 80, giving
            // Push.
            covered[i] = HasAncestorIn(burst.Parked[i].Path, recheckedPaths);
            if (covered[i])
                foldedCount++;
            else
                chargedTotal += burst.Parked[i].NodesDestroyed;
        }

        // > 100, not ≥: 100-node deletions stay prompt-free (files-on-demand.md 2.24).
        var verdict = chargedTotal > AskThreshold ? ScaleVerdict.Ask : ScaleVerdict.Push;

        var writtenAt = _timeProvider.GetTimestamp();
        for (var i = 0; i < burst.Parked.Count; i++)
            _verdicts[burst.Parked[i].FileId] = new Verdict(
                covered[i] ? ScaleVerdict.Covered : verdict, writtenAt);

        // Every decided burst logs its size, not just the prompted ones.
        _logger.LogInformation(
            "Large delete: {Total} node(s) across {Roots} root(s), {Folded} folded into an ancestor — {Verdict}{Cap} (threshold {Threshold})",
            chargedTotal, burst.Parked.Count - foldedCount, foldedCount,
            verdict is ScaleVerdict.Ask ? "holding for the user to confirm" : "releasing",
            onMaxSpan ? ", burst still arriving" : string.Empty,
            AskThreshold);

        // Settled is raised while the gate is still held; re-entries from subscribers on other
        // threads wait for the decision to finish.
        foreach (var (fileId, _, _) in burst.Parked)
            _settled.OnNext(fileId);

        // The dispatch scope is released last, after every verdict is stored and announced.
        burst.Scope.Dispose();
    }

    private static bool HasAncestorIn(string path, HashSet<string> paths)
    {
        // Path.GetDirectoryName returns null at a root, which ends the walk up the tree.
        for (var parent = Path.GetDirectoryName(path);
            !string.IsNullOrEmpty(parent);
            parent = Path.GetDirectoryName(parent))
        {
            if (paths.Contains(parent))
                return true;
        }

        return false;
    }

    public void Dispose()
    {
        _timer.Dispose();
        _settled.Dispose();
    }

    private void Sweep()
    {
        if (_verdicts.Count == 0)
            return;

        var now = _timeProvider.GetTimestamp();
        List<FileId>? stale = null;

        foreach (var (fileId, verdict) in _verdicts)
        {
            // Entries strictly older than five minutes are dropped.
            if (_timeProvider.GetElapsedTime(verdict.WrittenAt, now) > VerdictLifetime)
                (stale ??= []).Add(fileId);
        }

        if (stale is not null)
            foreach (var fileId in stale)
                _verdicts.Remove(fileId);
    }

    private sealed class Burst
    {
        public required IDisposable Scope { get; init; }
        public long StartedAt;
        public List<ParkedRoot> Parked { get; } = [];
    }

    private readonly record struct ParkedRoot(FileId FileId, string Path, int NodesDestroyed);

    private readonly record struct Verdict(ScaleVerdict Value, long WrittenAt);
}
