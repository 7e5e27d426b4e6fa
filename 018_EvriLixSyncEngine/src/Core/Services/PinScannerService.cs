/*
 * Periodically scans the tree under the MyFiles special directory for pin mismatches and queues
 * one operation per mismatch: a proactive hydration for each NeedsHydration entry and a
 * dehydration for each NeedsDehydration entry. A timer runs the scan immediately on Start and then
 * every 30 seconds, and ScanNow runs it on the caller's thread. Both paths share the _scanning
 * flag, so only one scan runs at a time and an overlapping call returns at once instead of
 * waiting. Timer ticks also check _started, so a tick that arrives after Stop or Dispose does
 * nothing.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Operations.Local;
using static EvriLix.Shared.Data.FileInSyncState;
using static System.IO.FileShare;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;
using ISpecialDirsHandler = EvriLix.Shared.Contracts.ISpecialDirsHandler;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.SyncEngine.Core.Services;

internal sealed partial class PinScannerService : IDisposable
{
    private static readonly TimeSpan ScanInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Passed to ScanDirectory as the limit for each scan cycle.
    /// </summary>
    private const int BatchLimit = 100;

    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ISpecialDirsHandler _specialDirs;
    private readonly IFileOperationWrapper _fileOps;
    /// <summary>
    /// Lazy, so the requestor is only resolved when the first mismatch is dispatched.
    /// </summary>
    private readonly Lazy<IOperationRequestor> _operationRequestor;
    private readonly ILogger<PinScannerService> _logger;

    private Timer? _timer;
    /// <summary>
    /// Set to 1 while a scan runs and 0 otherwise; it is changed only through Interlocked and
    /// Volatile.
    /// </summary>
    private int _scanning;
    /// <summary>
    /// Volatile so that a timer thread sees the change made by Stop or Dispose.
    /// </summary>
    private volatile bool _started;

    public PinScannerService(
        ISyncRootPathProvider pathProvider,
        ISpecialDirsHandler specialDirs,
        IFileOperationWrapper fileOps,
        Lazy<IOperationRequestor> operationRequestor,
        ILogger<PinScannerService> logger)
    {
        _pathProvider = pathProvider;
        _specialDirs = specialDirs;
        _fileOps = fileOps;
        _operationRequestor = operationRequestor;
        _logger = logger;
    }

    public void Start()
    {
        // Calling Start a second time returns here, so a second timer is never created.
        if (_started) return;
        _started = true;
        // A due time of zero runs the first scan on a thread-pool thread right away, then once
        // every ScanInterval.
        _timer = new Timer(OnTimerTick, null, TimeSpan.Zero, ScanInterval);
    }

    public void Stop()
    {
        // Cleared before the timer is disposed, so a callback that is already queued returns at
        // the _started check instead of scanning.
        _started = false;
        _timer?.Dispose();
        _timer = null;
    }

    /// <summary>
    /// Runs synchronously on the caller's thread and returns without scanning if a timer scan is
    /// already in progress.
    /// </summary>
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

    private void ScanInternal()
    {
        // Sets the flag to 1 only if it is 0; if it was already 1, another scan owns it and this
        // call returns.
        if (Interlocked.CompareExchange(ref _scanning, 1, 0) != 0) return;

        try
        {
            var mismatches = new List<PinMismatch>();

            // Disposed when the try block ends, including when ScanDirectory or a dispatch throws.
            using var handle = _pathProvider.GetSyncRootDriveHandle();
            var myFilesDirFileId = _fileOps.GetFileId(_specialDirs.MyFilesDir);
            ScanDirectory(handle, myFilesDirFileId, mismatches, BatchLimit);

            var hydrationCount = 0;
            var dehydrationCount = 0;
            foreach (var m in mismatches)
            {
                if (m.Kind == PinMismatchKind.NeedsHydration) hydrationCount++;
                else dehydrationCount++;
            }

            if (mismatches.Count > 0)
            {
                ProcessMismatches(mismatches);
            }
        }
        catch (Exception ex)
        {
            // A failed cycle is logged and dropped, and the next tick starts over from a fresh
            // scan.
            _logger.LogWarning(ex, "Pin scan cycle failed");
        }
        finally
        {
            // Reset in finally so that a thrown exception cannot leave the flag set and block
            // every later scan.
            Volatile.Write(ref _scanning, 0);
        }
    }

    private void ProcessMismatches(List<PinMismatch> mismatches)
    {
        // Dispatch hydrations first — pinned files should become available ASAP.
        foreach (var mismatch in mismatches)
        {
            if (mismatch.Kind != PinMismatchKind.NeedsHydration) continue;
            // Each hydration failure is caught on its own, so one failure does not stop the other
            // hydrations or the dehydrations.
            try
            {
                DispatchHydration(mismatch);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Failed to dispatch hydration for `{FileId}`", mismatch.FileId);
            }
        }

        // Then dehydrations — frees local disk space.
        foreach (var mismatch in mismatches)
        {
            if (mismatch.Kind != PinMismatchKind.NeedsDehydration) continue;
            _logger.LogDebug("Dispatching dehydration for unpinned file `{FileId}`", mismatch.FileId);
            // A throw here is not caught per item; it ends the loop and is logged by
            // ScanInternal's catch.
            _operationRequestor.Value.RequestSpecificOperation(new DehydrateInput
            {
                FileId = mismatch.FileId,
                ParentOperationId = null,
            });
        }
    }

    private void DispatchHydration(PinMismatch mismatch)
    {
        _logger.LogDebug("Dispatching hydration for pinned file `{FileId}`", mismatch.FileId);
        _operationRequestor.Value.RequestSpecificOperation(new ProactiveHydrateInput
        {
            FileId = mismatch.FileId,
            ParentOperationId = null,
        });
    }
}

internal readonly record struct PinMismatch(FileId FileId, PinMismatchKind Kind);
