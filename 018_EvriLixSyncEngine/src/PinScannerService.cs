using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Periodic safety-net that runs every 30s and catches files whose pin state and
/// actual data-presence state have drifted out of sync.
///
/// Enqueues <see cref="ProactiveHydrateInput"/> for pinned-but-dehydrated files and
/// <see cref="DehydrateInput"/> for unpinned-but-hydrated ones.
/// </summary>
internal sealed partial class PinScannerService(
    ISyncRootPathProvider pathProvider,
    ISpecialDirsHandler specialDirs,
    IFileOperationWrapper fileOps,
    Lazy<IOperationRequestor> operationRequestor,
    ILogger<PinScannerService> logger
) : IDisposable
{
    private static readonly TimeSpan ScanInterval = TimeSpan.FromSeconds(30);
    private const  int               BatchLimit   = 100;

    /// <summary>
    /// The timer starts with no delay, so the first scan runs as soon as Start is called.
    /// </summary>
    private Timer? _timer;
    private int    _scanning;
    /// <summary>
    /// Volatile so a tick already queued on a timer thread sees Stop or Dispose and does nothing.
    /// </summary>
    private volatile bool _started;

    // Last batch dispatched; used to prefer fresh mismatches over ones already
    // dispatched in the previous scan cycle.
    private HashSet<FileId> _lastBatch = new();

    public void Start()
    {
        if (_started) return;
        _started = true;
        _timer = new Timer(OnTimerTick, null, TimeSpan.Zero, ScanInterval);
    }

    public void Stop()
    {
        _started = false;
        _timer?.Dispose();
        _timer = null;
    }

    /// <summary>Triggers a single scan synchronously.</summary>
    public void ScanNow() => ScanInternal();

    public void Dispose()
    {
        _started = false;
        _timer?.Dispose();
    }

    private void OnTimerTick(object? state)
    {
        if (!_started) return;
        ScanInternal();
    }

    /// <summary>
    /// ScanNow and timer ticks share this guard, so a manual scan that overlaps a running one does
    /// nothing.
    /// </summary>
    private void ScanInternal()
    {
        // Skip this tick if a previous scan is still running.
        if (Interlocked.CompareExchange(ref _scanning, 1, 0) != 0) return;

        try
        {
            var mismatches = new List<PinMismatch>();

            using var driveRoot = pathProvider.GetSyncRootDriveHandle();
            var cloudRootId = fileOps.GetFileId(specialDirs.MyFilesDir);
            // The last batch and limit are passed to the scan so it can favour files it has not
            // yet dispatched.
            ScanDirectory(driveRoot, cloudRootId, mismatches, _lastBatch, BatchLimit);

            if (mismatches.Count > 0)
            {
                var batch = ChooseBatch(mismatches, _lastBatch, BatchLimit);

                // Only the dispatched subset is remembered; mismatches left out of the batch count
                // as fresh again next cycle.
                _lastBatch = batch.Select(m => m.FileId).ToHashSet();
                ProcessMismatches(batch);
            }
            else
            {
                // With no mismatches, the backlog is forgotten so any later mismatch is treated as
                // fresh.
                _lastBatch = [];
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Pin scan cycle failed");
        }
        finally
        {
            Volatile.Write(ref _scanning, 0);
        }
    }

    /// <summary>
    /// Two-tier batch selection:
    /// 1. Fresh mismatches (FileId not in last batch) are dispatched first so new work
    ///    always makes it into the queue even when the backlog is non-empty.
    /// 2. If there's still room, backlog mismatches (FileIds from the last batch) are
    ///    appended.
    ///
    /// This prevents a stuck backlog from pushing fresh mismatches out of every
    /// dispatch window.
    /// </summary>
    internal static List<PinMismatch> ChooseBatch(
        List<PinMismatch>            mismatches,
        HashSet<FileId>              alreadyTried,
        int                          limit)
    {
        // Input order is kept within each tier; for example, with 150 fresh mismatches and a limit
        // of 100, no backlog items are sent.
        var fresh = new List<PinMismatch>(Math.Min(limit, mismatches.Count));
        foreach (var m in mismatches)
        {
            if (fresh.Count >= limit) break;
            if (!alreadyTried.Contains(m.FileId)) fresh.Add(m);
        }

        // Fill remaining slots with backlog so in-flight work gets re-dispatched too.
        foreach (var m in mismatches)
        {
            if (fresh.Count >= limit) break;
            // Example: 30 fresh and 200 backlog with a limit of 100 yields the 30 fresh plus the
            // first 70 backlog entries.
            if (alreadyTried.Contains(m.FileId)) fresh.Add(m);
        }

        return fresh;
    }

    private void ProcessMismatches(List<PinMismatch> mismatches)
    {
        // Enqueue hydration (pinned + dehydrated) first, dehydrations last. Both are
        // async via the queue, so the local loop just fans out dispatches.
        foreach (var mismatch in mismatches)
        {
            if (mismatch.Kind != PinMismatchKind.NeedsHydration) continue;

            try
            {
                // Each dispatch has its own try/catch so that one failure does not stop the
                // others.
                DispatchHydration(mismatch);
            }
            catch (Exception ex)
            {
                logger.LogDebug(ex, "Failed to dispatch hydration for `{FileId}`", mismatch.FileId);
            }
        }

        foreach (var mismatch in mismatches)
        {
            if (mismatch.Kind == PinMismatchKind.NeedsDehydration)
            {
                logger.LogDebug(
                    "Dispatching dehydration for unpinned file `{FileId}`",
                    mismatch.FileId);

                // Dehydration dispatches are not caught here; if one throws, the rest of the batch
                // is skipped and the whole cycle logs a warning.
                operationRequestor.Value.RequestSpecificOperation(
                    new DehydrateInput { FileId = mismatch.FileId },
                    parentOperationId: null);
            }
        }
    }

    private void DispatchHydration(PinMismatch mismatch)
    {
        logger.LogDebug(
            "Dispatching hydration for pinned file `{FileId}`",
            mismatch.FileId);

        operationRequestor.Value.RequestSpecificOperation(
            new ProactiveHydrateInput { FileId = mismatch.FileId },
            parentOperationId: null);
    }
}

internal readonly record struct PinMismatch(
    FileId             FileId,
    PinMismatchKind    Kind);
