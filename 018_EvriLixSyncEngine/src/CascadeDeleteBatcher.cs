using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.SyncEngine;

/// <summary>
///     Folds the deletion of a directory's contents into the deletion of the directory itself.
/// </summary>
/// <remarks>
///     Each deletion announcement is held as a pending deletion, grouped under the directory it vanished from.
///     A batch is dispatched once its quiet window elapses, once it reaches <see cref="FlatBatchCap" /> items,
///     or once an item arrives in its directory. Every pending deletion is then evaluated as itself.
/// </remarks>
internal sealed class CascadeDeleteBatcher : IDeleteArrivalSource, IDisposable
{
    /// <summary>
    /// Counted per directory; reaching it dispatches the batch at once instead of restarting its
    /// quiet window.
    /// </summary>
    internal const int FlatBatchCap = 65536;

    internal static readonly TimeSpan DefaultDebounceWindow = TimeSpan.FromSeconds(5);

    private readonly IOperationRequestor _requestor;
    private readonly ISyncEngineOrchestrator _orchestrator;
    private readonly ISyncBarrier _syncBarrier;
    private readonly IFileOperationWrapper _fileOps;
    private readonly TimeSpan _debounceWindow;
    private readonly IExceptionHandler<CascadeDeleteBatcher> _exceptionHandler;
    private readonly ILogger<CascadeDeleteBatcher> _logger;
    private readonly IDisposable _arrivalSubscription;
    private IDisposable? _pendingScope;
    private bool _disposed;

    private readonly Lock _lock = new();
    /// <summary>
    /// Keyed by directory path, ignoring case, so paths differing only in case share one batch.
    /// </summary>
    private readonly Dictionary<string, Batch> _batches = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds only batches whose directory identity resolved; it lets journal changes, which name a
    /// parent id, find their batch.
    /// </summary>
    private readonly Dictionary<FileId, Batch> _byDirectoryFileId = new();

    public CascadeDeleteBatcher(
        IOperationRequestor requestor,
        ISyncEngineOrchestrator orchestrator,
        ISyncBarrier syncBarrier,
        IFileOperationWrapper fileOps,
        IFileJournalWatcher journalWatcher,
        TimeSpan debounceWindow,
        IExceptionHandler<CascadeDeleteBatcher> exceptionHandler,
        ILogger<CascadeDeleteBatcher> logger)
    {
        _requestor = requestor;
        _orchestrator = orchestrator;
        _syncBarrier = syncBarrier;
        _fileOps = fileOps;
        _debounceWindow = debounceWindow;
        _exceptionHandler = exceptionHandler;
        _logger = logger;

        // Subscribed before any batch exists; the handler itself takes the lock before reading
        // shared state.
        _arrivalSubscription = journalWatcher.Changes.SubscribeHandled(OnJournalChanges, exceptionHandler);
    }

    /// <inheritdoc />
    public bool HasPendingArrivals
    {
        get
        {
            using Lock.Scope scope = _lock.EnterScope();
            return _batches.Count > 0;
        }
    }

    /// <summary>
    ///     Holds a deletion announcement as part of the batch for its directory, or dispatches it as its own
    ///     decision if the batcher is disposed or the path has no directory to fold under.
    /// </summary>
    public void Enqueue(Node node, string path, FileId fileId, DeleteOrigin origin)
    {
        string? directory = Path.GetDirectoryName(path);

        List<PendingDelete>? dispatchNow = null;
        string? flushKey = null;
        using (_lock.EnterScope())
        {
            // After disposal no batch is created, so nothing can be left waiting on a timer that
            // will never be flushed.
            if (_disposed || string.IsNullOrEmpty(directory))
            {
                dispatchNow = [new PendingDelete(node, path, fileId, origin, ParentFileId: null)];
            }
            else
            {
                // The deleted item was itself the directory of a batch; its pending children are absorbed by
                // this delete.
                if (_batches.Remove(path, out Batch? carriedBy))
                {
                    RetireBatch(carriedBy);
                    _logger.LogDebug(
                        "Delete cascade folded: `{FileId}` absorbs {Count} pending children",
                        fileId,
                        carriedBy.Children.Count);
                }

                if (!_batches.TryGetValue(directory, out Batch? batch))
                {
                    batch = CreateBatch(directory);
                    _batches[directory] = batch;

                    // An unresolved directory is not indexed, so arrivals in it cannot release the
                    // batch early.
                    if (batch.DirectoryFileId != FileId.Default)
                        _byDirectoryFileId[batch.DirectoryFileId] = batch;
                }

                // Keyed by file id, so a repeated announcement for the same item replaces the
                // earlier one instead of adding to the count.
                batch.Children[fileId] = new PendingDelete(
                    node,
                    path,
                    fileId,
                    origin,
                    batch.DirectoryFileId == FileId.Default ? null : batch.DirectoryFileId);

                // At the cap the timer is left as it was; the flush that follows retires it.
                if (batch.Children.Count >= FlatBatchCap)
                {
                    flushKey = directory;
                }
                else
                {
                    ResetTimer(batch);
                }

                // One dispatch scope covers every batch held, down to the last settlement.
                _pendingScope ??= _orchestrator.BeginDispatchScope();
            }
        }

        // Dispatched outside the lock so requesting operations never runs while the lock is held.
        if (dispatchNow is not null)
            Dispatch(dispatchNow);

        if (flushKey is not null)
            FlushAsync(flushKey, "flat-case cap");
    }

    private Batch CreateBatch(string directoryPath)
    {
        FileId directoryFileId = FileId.Default;

        try
        {
            // The identity of the directory deletions under it will name as their parent. It may not have
            // resolved yet, in which case the batch flushes on the timer alone.
            directoryFileId = _fileOps.GetFileId(directoryPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogDebug(
                ex,
                "Could not resolve the key directory of a delete batch; it flushes on quiet alone");
        }

        return new Batch { DirectoryPath = directoryPath, DirectoryFileId = directoryFileId };
    }

    private void ResetTimer(Batch batch)
    {
        // Disposing the old timer before replacing it means each new announcement pushes the flush
        // a full window further out, e.g. three deletions one second apart with a 5 s window flush
        // about 7 s after the first.
        batch.Timer?.Dispose();
        batch.Timer = new Timer(
            _ =>
            {
                // Fire and forget; the flush reports its own failures.
                _ = FlushAsync(batch.DirectoryPath, "quiet window elapsed");
            },
            null,
            _debounceWindow,
            Timeout.InfiniteTimeSpan);
    }

    // An item created, modified or renamed under a folded directory shows the directory is not being deleted;
    // every deletion beneath it is released to be decided as itself.
    private void OnJournalChanges(JournalChange[] changes)
    {
        // Read without the lock as a cheap early exit; the lookup below is repeated under the
        // lock.
        if (_byDirectoryFileId.Count == 0)
            return;

        List<string>? releases = null;
        using (_lock.EnterScope())
        {
            foreach (JournalChange change in changes)
            {
                // Only the three arrival kinds count; a change carrying none of them, such as a
                // deletion, leaves the batch held.
                if ((change.Changes & (FileChangeType.ItemCreated | FileChangeType.ItemModified | FileChangeType.ItemRenamed))
                    == FileChangeType.Neutral)
                {
                    continue;
                }

                // The same directory can be added more than once; the second flush finds its batch
                // gone and returns.
                if (_byDirectoryFileId.TryGetValue(change.ParentId, out Batch? batch))
                    (releases ??= []).Add(batch.DirectoryPath);
            }
        }

        if (releases is null)
            return;

        foreach (string directory in releases)
            FlushAsync(directory, "an item arrived in the directory");
    }

    // Dispatches every deletion held under the directory, each as its own decision, once the barrier allows it.
    private async Task FlushAsync(string key, string reason)
    {
        try
        {
            // The barrier is awaited before the batch is taken, so announcements arriving
            // meanwhile still join it and are dispatched with it.
            await _syncBarrier.CheckAsync(SyncBarrierPoint.BeforeDeleteRootEvaluation).ConfigureAwait(false);

            List<PendingDelete> dispatch;
            using (_lock.EnterScope())
            {
                // Another flush, a fold into a parent deletion or disposal may already have
                // removed the batch.
                if (!_batches.Remove(key, out Batch? batch))
                    return;

                RetireBatch(batch);
                dispatch = [.. batch.Children.Values];
            }

            _logger.LogInformation(
                "Delete batch flushing {Count} root(s) ({Reason})",
                dispatch.Count,
                reason);

            Dispatch(dispatch);
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Delete batch flush cancelled");
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Delete batch flush failed");
        }
        finally
        {
            // Runs on every path, including an early return or a failure, so the dispatch scope
            // cannot outlive the last batch.
            ReleaseScopeIfEmpty();
        }
    }

    private void Dispatch(List<PendingDelete> items)
    {
        foreach (PendingDelete pending in items)
            _requestor.RequestSpecificOperation<EvaluateDeleteRootInput>(pending.ToDeleteRoot());
    }

    /// <summary>Must be called with <see cref="_lock" /> held.</summary>
    private void RetireBatch(Batch batch)
    {
        batch.Timer?.Dispose();
        batch.Timer = null;

        // Removed only when it was added; unresolved identities were never indexed.
        if (batch.DirectoryFileId != FileId.Default)
            _byDirectoryFileId.Remove(batch.DirectoryFileId);
    }

    // The dispatch scope is released once no batch remains.
    private void ReleaseScopeIfEmpty()
    {
        IDisposable? releaseNow = null;
        using (_lock.EnterScope())
        {
            // The scope is taken out under the lock but disposed outside it.
            if (_batches.Count == 0 && _pendingScope is not null)
            {
                releaseNow = _pendingScope;
                _pendingScope = null;
            }
        }

        releaseNow?.Dispose();
    }

    public void Dispose()
    {
        List<PendingDelete> dispatch = [];
        IDisposable? releaseNow;

        using (_lock.EnterScope())
        {
            // Set first so any Enqueue after this point dispatches directly instead of starting a
            // new batch.
            _disposed = true;

            foreach (Batch batch in _batches.Values)
            {
                RetireBatch(batch);
                dispatch.AddRange(batch.Children.Values);
            }

            _batches.Clear();
            releaseNow = _pendingScope;
            _pendingScope = null;
        }

        // Unsubscribed before dispatching so arrivals no longer try to flush batches that are
        // already cleared.
        _arrivalSubscription.Dispose();

        if (dispatch.Count > 0)
        {
            _logger.LogInformation("Delete batcher disposing with {Count} pending root(s)", dispatch.Count);
            // Pending deletions are sent on rather than dropped, each still naming its resolved
            // parent.
            Dispatch(dispatch);
        }

        // Released only after the final dispatch, so the scope covers it.
        releaseNow?.Dispose();
    }

    private sealed class Batch
    {
        public required string DirectoryPath { get; init; }

        public required FileId DirectoryFileId { get; init; }

        public Timer? Timer { get; set; }

        public Dictionary<FileId, PendingDelete> Children { get; } = new();
    }

    internal sealed record PendingDelete(
        Node Node,
        string Path,
        FileId FileId,
        DeleteOrigin Origin,
        FileId? ParentFileId)
    {
        /// <summary>
        /// Each pending deletion becomes its own root decision, with no parent operation linking it
        /// to others.
        /// </summary>
        public EvaluateDeleteRootInput ToDeleteRoot() =>
            new()
            {
                Node = Node,
                Path = Path,
                FileId = FileId,
                Origin = Origin,
                ParentFileId = ParentFileId,
                ParentOperationId = null
            };
    }
}
