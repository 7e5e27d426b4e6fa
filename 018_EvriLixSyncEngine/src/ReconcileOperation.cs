/*
 * Reconciles one sync item by building a snapshot of its state and turning it into an
 * OperationResult. The snapshot comes either from a remote node carried by the input or from
 * opening the local file by its id. StartImpl routes on the snapshot outcome: a ready snapshot
 * becomes facts, claims identities and goes through the Classifier; skips, deferrals and corrupt
 * identities map to their own results. ApplyTransition runs the transition's effects in order,
 * updates the unsyncable-file tracker, dispatches continuations only when every effect succeeded,
 * and maps the terminal to a result. _measuredFileId is written by Reconcile or ReconcileCorrupt
 * and read afterwards by StartImpl and the MeasuredFileId override.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed class ReconcileOperation : Operation<ReconcileBaseInput>
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IOperationRequestor _requestor;
    private readonly ISnapshotBuilder _snapshotBuilder;
    private readonly IMarkedNodeLookup _markedNodeLookup;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly InlineActionExecutor _actionExecutor;
    private readonly IUnsyncableFileTracker _unsyncableTracker;
    private readonly IExceptionHandler<ReconcileOperation> _exceptionHandler;
    
    /// <summary>
    /// Local file id observed by this run. It stays null on the skip and defer paths, and when the
    /// facts carry no local file.
    /// </summary>
    private FileId? _measuredFileId;
    
    protected override FileId? MeasuredFileId => _measuredFileId;

    public ReconcileOperation(
        IFileOperationWrapper fileOperationWrapper,
        IOperationRequestor requestor,
        ISnapshotBuilder snapshotBuilder,
        IMarkedNodeLookup markedNodeLookup,
        ISyncRootPathProvider pathProvider,
        InlineActionExecutor actionExecutor,
        IUnsyncableFileTracker unsyncableTracker,
        IExceptionHandler<ReconcileOperation> exceptionHandler,
        ILogger<ReconcileOperation> logger)
        : base(logger)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _requestor = requestor;
        _snapshotBuilder = snapshotBuilder;
        _markedNodeLookup = markedNodeLookup;
        _pathProvider = pathProvider;
        _actionExecutor = actionExecutor;
        _unsyncableTracker = unsyncableTracker;
        _exceptionHandler = exceptionHandler;
    }

    // The decision loop settles its own retries through the transition's re-trigger.
    public override bool ResolvesItsOwnRetry => true;

    /// <summary>
    /// Exactly one snapshot branch assigns OperationResult. A snapshot subtype not matched here
    /// throws rather than leaving the result unset.
    /// </summary>
    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        var snapshot = await GetSnapshot(ct).ConfigureAwait(false);

        switch (snapshot)
        {
            case SnapshotResult.Ready ready:
                OperationResult = await Reconcile(ready.Snapshot, ct).ConfigureAwait(false);
                break;
            case SnapshotResult.Skip skip:
                OperationResult = SkipResult(skip);
                break;
            case SnapshotResult.RetryLater retryLater:
                OperationResult = DeferResult(retryLater);
                break;
            case SnapshotResult.CorruptIdentity corrupt:
                OperationResult = await ReconcileCorrupt(corrupt, ct).ConfigureAwait(false);
                break;
            default:
                throw new InvalidOperationException($"Unexpected snapshot result: {snapshot.GetType().Name}");
        }
        
        // Attach the probe-measured identity to the outcome when it carries none.
        if (OperationResult.DiscoveredFileId is null && _measuredFileId is { } measured)
        {
            // A non-destructive copy with only the discovered id filled in; every other field of
            // the branch's result is kept.
            OperationResult = OperationResult with { DiscoveredFileId = measured };
        }
    }

    private OperationResult SkipResult(SnapshotResult.Skip skip)
    {
        _logger.LogDebug("Snapshot skipped: {Reason}", skip.Reason);
        return OperationResult.NoOp(skip.Reason);
    }

    /// <summary>
    /// The retry delay is a fixed two seconds whatever reason the snapshot builder gave.
    /// </summary>
    private OperationResult DeferResult(SnapshotResult.RetryLater retryLater)
    {
        // Not a fault — a snapshot build failure with a scheduled retry, so it is logged at
        // information severity.
        // Design intent: design-documentation/implementations/symmetric-reconcile-design.md
        _logger.LogInformation(
            "Snapshot build deferred: {Reason} [FileId=`{FileId}`]",
            retryLater.Reason,
            Input.FileId);
        return OperationResult.RetryLater(
            retryLater.Reason,
            TimeSpan.FromSeconds(2));
    }

    /// <summary>
    /// Drives one reconcile from a facts set: runs the classifier and applies the transition's effects.
    /// Facts are a by-value snapshot with memoised probes
    /// (design-documentation/implementations/post-quiescence-reconcile-design.md).
    /// </summary>
    private async ValueTask<OperationResult> Reconcile(ReconciliationSnapshot snapshot, CancellationToken ct)
    {
        SetOperationData(snapshot);

        // Only a remote-driven input contributes a carried delete origin; local inputs pass null.
        var facts = ReconcileFacts.From(
            snapshot,
            (Input as ReconcileFromRemoteInput)?.CarriedDeleteOrigin);
        // When the facts are not the WithLocal kind, file is null, so the measured id is also
        // reset to null here.
        var file = (facts as ReconcileFacts.WithLocal)?.File;
        _measuredFileId = file?.FileId;
        
        // Only an input that arrived without a FileId claims the one discovered from the local
        // file. A failed claim means another in-flight operation owns it, so this run aborts by
        // throwing instead of returning a result.
        if (Input.FileId == null && file?.FileId is { } claimedFileId)
        {
            if (!_requestor.TryClaimFileId(Input, claimedFileId, GetType()))
            {
                throw new OperationAbortedException(
                    $"file {claimedFileId} owned by an in-flight operation — it re-reconciles on finish");
            }
        }

        // Claim the remote node key when the input carries none yet.
        var identity = ItemIdentity.From(Input);
        // ItemIdentity.From may yield null, and then the key is claimed as well. The key pairs the
        // node's journal id with its node id.
        if (identity?.NodeKey is null && facts.RemoteCurrentNode is { } node)
        {
            _requestor.ClaimNodeKey(
                Input,
                new RemoteNodeKey(node.Reference.JournalId, node.NodeId),
                GetType());
        }

        // The guard keeps Describe from building its string when trace logging is off.
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("[FACTS] `{FileId}` {Facts}", file?.FileId, facts.Describe());
        }

        var transition = await Classifier.Classify(facts).ConfigureAwait(false);

        // Probes are memoised, so this only reports probes the classifier actually read.
        if (_logger.IsEnabled(LogLevel.Trace) && facts.AnyProbeRead)
        {
            _logger.LogTrace("[PROBES] `{FileId}` {Probes}", file?.FileId, facts.DescribeProbes());
        }

        // The collision probe is awaited only if the classifier already created its value, so this
        // check never triggers a fresh probe.
        var destinationCollisionOccupant = facts.DestinationCollision.IsValueCreated
                                         && await facts.DestinationCollision.Value.ConfigureAwait(false) is not null;
        // The name counts as contended if another item occupies the destination, or if a remote
        // node with no local counterpart leads the transition to a RenameToConflictAction.
        var destinationNameContended = destinationCollisionOccupant
                                    || (facts.RemoteCurrentNode is { LocalNodeInfo: null }
                                        && transition.Effects.Any(effect => effect is RenameToConflictAction));
        
        // The deferral request is made only when there is a local file id and the name is
        // contended. When the holder accepts it, the transition is dropped unapplied and this run
        // aborts.
        if (file?.FileId is { } fileId && destinationNameContended && _requestor.TryDeferToItemHolder(fileId, GetType()))
        {
            throw new OperationAbortedException(
                $"destination name for {fileId} was arbitrated beside an operation holding " +
                "the item — it re-reconciles on finish");
        }

        return await ApplyTransition(transition, file?.FileId, facts, ct).ConfigureAwait(false);
    }

    private async ValueTask<OperationResult> ApplyTransition(
        Transition transition,
        FileId? fileId,
        ReconcileFacts? facts,
        CancellationToken ct)
    {
        // Synced settles silently — the steady state fires this every pin-check tick.
        if (transition.Terminal != Terminal.Synced)
        {
            _logger.LogInformation(
                "[DECISION] Terminal: `{Terminal}` — `{Reason}` [FileId=`{FileId}`, NodeId=`{NodeId}`]",
                transition.Terminal,
                transition.Reason,
                fileId,
                facts?.RemoteCurrentNode?.NodeId);
        }

        // Execute effects in order. Any outcome other than Succeeded requests a re-reconciliation;
        // WorldMoved (world changed under us) additionally stops applying the remaining effects.
        var needsReReconciliation = false;
        foreach (var action in transition.Effects)
        {
            // Effects run one at a time in list order, each awaited before the next.
            var outcome = await _actionExecutor.ExecuteAsync(action, OperationId, ct).ConfigureAwait(false);

            if (outcome != InlineActionOutcome.Succeeded)
            {
                needsReReconciliation = true;

                if (outcome == InlineActionOutcome.WorldMoved)
                {
                    _logger.LogInformation(
                        "[RECONCILE] Effects stopped at {Action}: world moved mid-apply [FileId=`{FileId}`]",
                        action.GetType().Name,
                        fileId);
                    break;
                }
            }
        }

        // Presentation verbs are effects, not extra terminals (design-documentation/
        // implementations/symmetric-reconcile-design.md #3). Excluded items must surface as
        // amber in Explorer; resolved items clear their marker.
        if (facts is not null)
        {
            // Presentation is applied even when an effect failed or stopped the loop, and before
            // the retry return below. The corrupt path passes null facts and skips it.
            ApplyPresentation(transition.Presentation, facts);
        }

        if (needsReReconciliation)
        {
            // On this path continuations are not dispatched and ToOperationResult is not reached,
            // so no retry is marked resolved.
            return OperationResult.RetryLater(
                reason: "One of inline actions requested re-reconciliation",
                nextAttemptDelay: TimeSpan.FromSeconds(1));
        }

        foreach (var continuation in transition.Continuations)
        {
            _logger.LogTrace(
                "[DISPATCH] {OperationType} from decision for `{FileId}`",
                continuation.GetType().Name,
                fileId);
            // Each continuation is requested with this operation's id, only after all effects
            // succeeded.
            _requestor.RequestSpecificOperation(continuation, OperationId);
        }

        return ToOperationResult(transition, fileId);
    }

    /// <summary>
    /// Synced yields NoOp and ParkedExcluded or Gone yield Success, all three after marking the
    /// retry resolved. Working yields Success without marking it. Deferred depends on the
    /// re-trigger, and any other terminal is reported as an error and aborts.
    /// </summary>
    private OperationResult ToOperationResult(Transition transition, FileId? fileId)
    {
        switch (transition.Terminal)
        {
            case Terminal.Synced:
                _requestor.MarkRetryResolved(Input, fileId);
                return OperationResult.NoOp(transition.Reason);

            case Terminal.ParkedExcluded:
            case Terminal.Gone:
                _requestor.MarkRetryResolved(Input, fileId);
                return OperationResult.Success(transition.Reason);

            case Terminal.Working:
                return OperationResult.Success(transition.Reason);

            case Terminal.Deferred:
                // A timer re-trigger schedules a retry; every other re-trigger aborts, the
                // unexpected ones loudly.
                switch (transition.Retrigger)
                {
                    case Retrigger.Timer timer:
                        return OperationResult.RetryLater(transition.Reason, timer.Delay);
                    case Retrigger.ExternalEvent:
                        return OperationResult.Abort(transition.Reason);
                    case Retrigger.None:
                        _logger.LogWarning(
                            "[DECISION] Deferred with no re-trigger — `{Reason}` [FileId=`{FileId}`]",
                            transition.Reason,
                            fileId);
                        return OperationResult.Abort(transition.Reason);
                    // A classifier branch flagged unreachable is reported through the exception
                    // handler as an error before aborting.
                    case Retrigger.UnreachableBranch:
                        _exceptionHandler.HandleAsError(
                            new InvalidOperationException($"Unreachable classifier branch: {transition.Reason}"),
                            message: $"Unreachable classifier branch [FileId=`{fileId}`]");
                        return OperationResult.Abort(transition.Reason);
                    default:
                        // This also covers a null re-trigger, which is rendered as "null" in the
                        // message.
                        _exceptionHandler.HandleAsError(
                            new InvalidOperationException(
                                $"Deferred transition with unknown re-trigger `{transition.Retrigger?.ToString() ?? "null"}`: {transition.Reason}"));
                        return OperationResult.Abort(transition.Reason);
                }

            default:
                _exceptionHandler.HandleAsError(
                    new InvalidOperationException($"Unknown terminal `{transition.Terminal}`: {transition.Reason}"));
                return OperationResult.Abort(transition.Reason);
        }
    }

    /// <summary>
    /// Routes to the remote or local snapshot path. A remote-driven reconcile (post-remote-change)
    /// carries no FileId — the local file may not exist yet — so the remote path builds the snapshot
    /// from the remote node directly (design-documentation/implementations/symmetric-reconcile-design.md
    /// "Inputs and trigger").
    /// </summary>
    private ValueTask<SnapshotResult> GetSnapshot(CancellationToken ct)
    {
        // The route depends only on the input's runtime type, not on whether a FileId is present.
        if (Input is ReconcileFromRemoteInput remoteInput)
        {
            return GetSnapshotFromRemote(remoteInput, ct);
        }

        return GetSnapshotFromLocal(ct);
    }

    private async ValueTask<SnapshotResult> GetSnapshotFromRemote(ReconcileFromRemoteInput input, CancellationToken ct)
    {
        var node = input.Node;

        _logger.LogTrace(
            "Remote entry for node {NodeId} `{NodeName}` in journal {JournalId} [marked={MarkedFileId}]",
            node.NodeId,
            node.Name,
            node.Reference.JournalId,
            node.LocalNodeInfo?.FileId);

        // The remote path opens no local handle, so it cannot hit the lock and gone cases the
        // local path handles.
        return await _snapshotBuilder.BuildFromRemoteAsync(node, ct).ConfigureAwait(false);
    }

    private async ValueTask<SnapshotResult> GetSnapshotFromLocal(CancellationToken ct)
    {
        if (Input.FileId is not { } fileId)
        {
            // Without an id there is nothing to open, so local reconcile is a no-op rather than an
            // error.
            return new SnapshotResult.Skip("FileId is null");
        }

        if (fileId == _pathProvider.GetSyncRootFileId())
        {
            return new SnapshotResult.Skip("Sync root folder is not a syncable item");
        }

        if (Input.Reason is { } reason)
        {
            // The display name gets the id and reason before the open, so a failed open still
            // shows something meaningful. A ready snapshot later replaces it with the path.
            UpdateDisplayName($"`{fileId}` ({reason})");
        }

        // Opens may be racy; a file can be silently deleted or locked by other apps.
        // Design intent: design-documentation/implementations/symmetric-reconcile-design.md — "#5. Handler & Race Safety".
        SafeHandle handle;
        try
        {
            // The share flags let other processes keep reading, writing and deleting the file
            // while this handle is open.
            handle = _pathProvider.OpenHandle(
                fileId,
                default(DesiredAccess),
                FileShare.Read | FileShare.Write | FileShare.Delete,
                true,
                false,
                true,
                false);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogInformation("File `{FileId}` gone, skipping reconciliation", fileId);
            return new SnapshotResult.Skip($"File {fileId} gone during handle open");
        }
        catch (IOException ex) when (ex.HResult == unchecked((int)0x80070057))
        {
            // Ghost FileId: the path raced a concurrent remove-then-create, so the identity is
            // unresolvable — indistinguishable from a gone item. Skip and let the path's fresh
            // identity reconcile.
            _logger.LogInformation("File `{FileId}` deleted (invalid FileId), skipping reconciliation", fileId);
            return new SnapshotResult.Skip($"File {fileId} deleted (invalid parameter)");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogInformation(
                ex,
                "File `{FileId}` locked during handle open (hr=0x{HResult:X8}), will retry",
                fileId,
                ex.HResult);
            return new SnapshotResult.RetryLater($"File {fileId} locked during handle open");
        }

        // The handle stays open until the snapshot build finishes and is disposed even if the
        // build throws.
        using (handle)
        {
            var attributes = _fileOperationWrapper.GetAttributes(handle);
            var usnRecord = _fileOperationWrapper.GetUsn(handle);

            // No journal record drives this reconcile, so a change is synthesized with zero change
            // and reason flags, the current UTC time, and the parent id read from the handle.
            var result = await _snapshotBuilder.BuildFromLocalAsync(
                new JournalChange
                {
                    FileId = fileId,
                    Changes = 0,
                    RawReason = 0,
                    Attributes = attributes,
                    ParentId = usnRecord.ParentFileId,
                    Timestamp = DateTime.UtcNow,
                    ParentIdentityHint = Input.ParentIdentityHint
                },
                ct).ConfigureAwait(false);

            if (result is SnapshotResult.Ready ready)
            {
                // Falls back to the id in backticks when the snapshot has no local path. For
                // example, an id 42 with reason "pin" displays as "`42` (pin)".
                var path = ready.Snapshot.Local?.Path is { } p ? p.ToString() : $"`{fileId}`";
                UpdateDisplayName(Input.Reason is { } r ? $"{path} ({r})" : path);
            }

            return result;
        }
    }

    /// <summary>
    /// A reconcile at a path whose placeholder identity is corrupt. The corruption is reported and the
    /// classifier decides from the parent's remote children instead of a local snapshot.
    /// </summary>
    private async ValueTask<OperationResult> ReconcileCorrupt(
        SnapshotResult.CorruptIdentity corrupt,
        CancellationToken ct)
    {
        // The measured id is recorded before reporting, so StartImpl can still attach it to
        // whatever result the corrupt path produces.
        _measuredFileId = corrupt.FileId;
        _exceptionHandler.HandleAsError(corrupt.Exception, message: $"Corrupt placeholder identity for `{corrupt.FileId}`");

        var facts = new CorruptFacts
        {
            FileId = corrupt.FileId,
            IsDehydrated = corrupt.IsDehydrated,
            ResolveParentChildren = () => _markedNodeLookup.ResolveParentChildrenAsync(corrupt.ParentFileId)
        };
        var transition = await Classifier.ClassifyCorrupt(facts).ConfigureAwait(false);

        // Null facts make ApplyTransition skip presentation, so the tracker is not touched for a
        // corrupt identity.
        return await ApplyTransition(transition, corrupt.FileId, facts: null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Renders a transition's <see cref="Presentation"/> verb into the exclusion tracker
    /// (design-documentation/implementations/symmetric-reconcile-design.md #3): a Badge verdict
    /// becomes an amber marker; otherwise a marked item is resolved and anything else cleared.
    /// </summary>
    private void ApplyPresentation(Presentation presentation, ReconcileFacts facts)
    {
        // The local file's own id takes precedence over the input's.
        var withLocal = facts as ReconcileFacts.WithLocal;
        // Input.FileId is used only when the facts carry no local file. If neither source gives an
        // id, the tracker is left untouched.
        if ((withLocal is not null ? withLocal.File.FileId : Input.FileId) is not { } fileId)
        {
            return;
        }

        // A Badge only reports when the exclusion reason maps to an unsyncable reason. Otherwise
        // it returns without clearing any existing marker.
        if (presentation == Presentation.Badge)
        {
            // The amber exclusion marker for whatever reason the exclusion filter produced —
            // the single derivation (design-documentation/implementations/unsyncable-files-design.md).
            if (facts.ExclusionReason.ToUnsyncableReason() is { } unsyncableReason)
            {
                _unsyncableTracker.Report(fileId, unsyncableReason);
            }

            return;
        }

        // Both marker flags exist only on WithLocal facts, so facts without a local file always
        // fall through to Clear.
        if (withLocal is { HasLoudExclusionMarker: true } or { HasResolvingPinMarker: true })
        {
            // A marked item was resolved.
            _unsyncableTracker.MarkResolved(fileId);
            return;
        }

        _unsyncableTracker.Clear(fileId);
    }
}
