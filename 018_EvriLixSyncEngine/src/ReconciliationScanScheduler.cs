using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using TimeoutException = System.TimeoutException;

namespace EvriLix.SyncEngine;

/// <summary>
/// Drives the periodic reconciliation pipeline.
/// </summary>
/// <remarks>
/// <para>
/// Full scan: asks the journal cache for a fresh snapshot of every node, sweeps
/// stray entries at the sync root, then enqueues a <see cref="DirectoryScanInput"/>
/// for MyFiles. Downstream operations (<see cref="ReconcileFromCloudInput"/>,
/// <see cref="ReconcileFromLocalInput"/>) read their data from the journal cache,
/// so without the refresh the queue drains against a stale snapshot.
/// </para>
/// </remarks>
internal sealed class ReconciliationScanScheduler : IReconciliationScanScheduler, IDisposable
{
    /// <summary>
    /// Fifteen minutes between ticks; together with StalledTickThreshold this sets the stall report
    /// at 45 minutes of no progress.
    /// </summary>
    private static readonly TimeSpan PeriodicScanInterval = TimeSpan.FromMinutes(15);

    /// <summary>
    /// The watcher backlog below which a tick may run even though operations are
    /// pending: small enough not to be working — a full root scan queues around a
    /// thousand operations behind one detection burst, and <see
    /// cref="StalledTickThreshold"/>, not this number, is what catches a backlog
    /// that never drains.
    /// </summary>
    internal const int QuietEnoughToScan = 1000;

    /// <summary>
    /// How many scan ticks a draining-but-busy engine may survive without
    /// finishing a single operation before it is reported as stuck.
    /// </summary>
    internal const int StalledTickThreshold = 3;

    /// <summary>
    /// How long a caller waits for a full scan, and the upper bound on the root
    /// node lookup within it. A scan that outlasts the wait finishes in the
    /// background; a lookup that outlasts it is skipped and the next scheduled
    /// scan retries.
    /// </summary>
    internal static TimeSpan FullScanTimeout { get; set; } = TimeSpan.FromSeconds(30);

    private readonly ISpecialDirsHandler _specialDirsHandler;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly ISyncEngineOrchestrator _orchestrator;
    private readonly IJournalPermissionCache _permissionCache;
    private readonly IFileJournalWatcher _journalWatcher;
    private readonly IExceptionHandler<IReconciliationScanScheduler> _exceptionHandler;
    private readonly ILogger<ReconciliationScanScheduler> _logger;

    // Set by the journal watcher. Read by the periodic timer thread.
    private volatile bool _lastJournalIdle = true;

    private readonly Timer _periodicScanTimer;
    private readonly IDisposable _permissionChangedSubscription;

    private long _lastCompletedCount;
    private int _stalledTicks;
    private bool _disposed;

    public ReconciliationScanScheduler(
        ISpecialDirsHandler specialDirsHandler,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IRalveRiaJournalInfo journalInfo,
        IRalveRiaJournalNodeOperations nodeOperations,
        ISyncEngineOrchestrator orchestrator,
        IJournalPermissionCache permissionCache,
        IFileJournalWatcher journalWatcher,
        IExceptionHandler<IReconciliationScanScheduler> exceptionHandler,
        ILogger<ReconciliationScanScheduler> logger)
    {
        _specialDirsHandler = specialDirsHandler;
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _journalInfo = journalInfo;
        _nodeOperations = nodeOperations;
        _orchestrator = orchestrator;
        _permissionCache = permissionCache;
        _journalWatcher = journalWatcher;
        _exceptionHandler = exceptionHandler;
        _logger = logger;

        // The last idle value seen wins; it starts true, so until the watcher reports, only
        // ActiveCount decides idleness.
        _journalWatcher.IsIdle.Subscribe(isIdle => _lastJournalIdle = isIdle);

        // Every permission change runs a full scan, and that scan waits at most FullScanTimeout
        // before the stream moves to the next change.
        _permissionChangedSubscription = _permissionCache.PermissionChanged
            .SelectAwait(async (journalId, _) =>
            {
                await TriggerFullScan().ConfigureAwait(false);
                return journalId;
            })
            .SubscribeHandled(exceptionHandler);

        // Created disarmed; nothing fires until StartPeriodic arms it.
        _periodicScanTimer = new Timer(OnPeriodicScan, null, Timeout.Infinite, Timeout.Infinite);
    }

    public void StartPeriodic()
    {
        // The first tick comes one full interval after start, not straight away.
        _periodicScanTimer.Change(PeriodicScanInterval, PeriodicScanInterval);
    }

    public void StopPeriodic()
    {
        _periodicScanTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    public async Task RefreshPermissionsAndScan()
    {
        // The cache may be wrong and we're about to trust it — rebuild it
        // before scanning.
        await _permissionCache.InvalidateAndRefresh().ConfigureAwait(false);

        await TriggerFullScan().ConfigureAwait(false);
    }

    public async Task TriggerFullScan()
    {
        // The scan starts before the wait begins, so a timed-out wait only stops waiting and the
        // scan keeps running.
        var scan = RunFullScan();
        try
        {
            // WaitAsync throws TimeoutException on expiry and does not cancel the scan itself.
            await scan.WaitAsync(FullScanTimeout).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            _logger.LogInformation(
                "Full scan is still running after {Timeout}s — it finishes in the background",
                FullScanTimeout.TotalSeconds);
        }
    }

    private async Task RunFullScan()
    {
        try
        {
            // Failures are logged and swallowed so that a background scan that outlived its caller
            // can never leave an unobserved fault.
            await TriggerFullScanCore().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning(
                "Full scan timed out after {Timeout}s — will retry on next periodic scan",
                FullScanTimeout.TotalSeconds);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Full scan failed — will retry on next periodic scan");
        }
    }

    private async Task TriggerFullScanCore()
    {
        // The dispatch scope covers the refresh, the sweep and the enqueue as one unit.
        using (_orchestrator.BeginDispatchScope())
        {
            // This runs before anything is queued, because the queued operations read the journal
            // cache and would otherwise drain against the old snapshot.
            await _nodeOperations.ForceRefreshLocalState().ConfigureAwait(false);

            // The timeout starts only after the refresh, so the refresh is not limited by it.
            using var lookupTimeout = new CancellationTokenSource(FullScanTimeout);
            var ct = lookupTimeout.Token;

            // The sweep does not take the token, so only the root lookup can be cut short.
            SweepRootLevelStrays();

            // Enqueue directory scan for MyFiles.
            var myFilesId = _fileOperationWrapper.GetFileId(_specialDirsHandler.MyFilesDir);
            var rootNode = await _nodeOperations.FindNodeRaw(
                    _journalInfo.RootJournalId, _journalInfo.RootJournalId)
                .WaitAsync(ct)
                .ConfigureAwait(false);
            // With no root node, MyFiles is not scanned on this pass, and a later scan tries
            // again.
            if (rootNode is not null)
            {
                _orchestrator.RequestSpecificOperation<DirectoryScanInput>(new DirectoryScanInput
                {
                    FileId = myFilesId,
                    ParentOperationId = null,
                    DirectoryNode = rootNode
                });
            }
        }
    }

    /// <summary>
    /// Catches stray entries at the sync root: every entry other than MyFiles and
    /// SharedWithMe gets a local reconciliation.
    /// </summary>
    private void SweepRootLevelStrays()
    {
        var root = _pathProvider.GetRootPath();

        // Entries come back as full paths, which is why they are compared with the full special
        // directory paths below.
        foreach (var entry in Directory.EnumerateFileSystemEntries(root.ToString()))
        {
            // Matching ignores case, so a difference in case alone still counts as the special
            // directory.
            if (string.Equals(entry, _specialDirsHandler.MyFilesDir.ToString(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(entry, _specialDirsHandler.SharedWithMeDir.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            try
            {
                // GetFileId opens the entry, and it throws if the entry is gone or locked; that
                // skips only this one entry.
                _orchestrator.RequestSpecificOperation<ReconcileFromLocalInput>(
                    new ReconcileFromLocalInput
                    {
                        FileId = _fileOperationWrapper.GetFileId(entry),
                        Reason = "Root-level stray sweep",
                        IsDirectory = Directory.Exists(entry),
                        ParentOperationId = null
                    });
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // An entry vanished or is locked between enumeration and open.
                _logger.LogDebug(ex, "Root sweep could not open a stray entry, skipping");
            }
        }
    }

    /// <summary>
    /// This is async void because the timer callback has to return void, so every exception must be
    /// caught here or it would end the process.
    /// </summary>
    private async void OnPeriodicScan(object? state)
    {
        try
        {
            await RunPeriodicScanTick().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Error leaked through to the periodic scan timer");
        }
    }

    /// <summary>
    /// One tick of the periodic scan. Internal for testing — a background timer
    /// pool thread has no synchronization context, so a test cannot await one.
    /// </summary>
    internal async Task RunPeriodicScanTick()
    {
        var pending = _orchestrator.ActiveCount;
        var completed = _orchestrator.CompletedCount;

        // A tick is skipped only if the engine is busy and the backlog is above 1000; any smaller
        // backlog still scans.
        if (!IsEngineIdle() && pending > QuietEnoughToScan)
        {
            // This compares against the previous tick's count, so it has to run before
            // _lastCompletedCount is overwritten.
            ReportIfNothingIsFinishing(pending, completed);
            _lastCompletedCount = completed;

            _logger.LogInformation(
                "Periodic scan skipped — {Pending} operations pending, {Completed} finished so far",
                pending,
                completed);
            return;
        }

        // This tick lets the engine through, so the stall count starts over.
        _stalledTicks = 0;
        _lastCompletedCount = completed;

        _logger.LogInformation(
            "Periodic scan running — {Pending} operations pending, {Completed} finished so far",
            pending,
            completed);

        await RefreshPermissionsAndScan().ConfigureAwait(false);
    }

    private void ReportIfNothingIsFinishing(int pending, long completed)
    {
        // Any change in the completed count, even one finished operation, starts the stall count
        // over.
        if (completed != _lastCompletedCount)
        {
            _stalledTicks = 0; // it recovered
            return;
        }

        _stalledTicks++;
        // The check is for equality, not at-or-above, so a long stall is reported on the third
        // skipped tick and not again until the count has reset.
        if (_stalledTicks != StalledTickThreshold)
        {
            return;
        }

        // 3 ticks at 15 minutes, with nothing finishing, is reported once as an error.
        _exceptionHandler.HandleAsError(
            new SyncEngineStalledException(
                $"Sync engine stalled: {pending} operations pending and none finished across " +
                $"{StalledTickThreshold} scan ticks ({StalledTickThreshold * PeriodicScanInterval.TotalMinutes} minutes). " +
                "The engine is holding work it cannot complete."));
    }

    private bool IsEngineIdle()
    {
        // The engine counts as idle only when no operations are active and the watcher is either
        // stopped or reports idle.
        return _orchestrator.ActiveCount == 0
               && (!_journalWatcher.IsRunning || _lastJournalIdle);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag makes a second Dispose do nothing, so the timer and the subscription are
        // released once.
        _disposed = true;
        // Disarming first stops new callbacks from being queued; a callback already running can
        // still finish.
        _periodicScanTimer.Change(Timeout.Infinite, Timeout.Infinite);
        _periodicScanTimer.Dispose();
        _permissionChangedSubscription.Dispose();
    }
}
