/*
 * Reconciles one item by taking a snapshot of its local and remote state from the subclass,
 * clearing a stale excluded pin state, asking DecisionFunction for a decision, and running that
 * decision's inline actions in order. After the actions it turns the outcome into an
 * OperationResult and requests any dispatched follow-up operations under this operation's id.
 * Every handler returns whether another reconcile pass is needed, and only a failed placeholder
 * update returns true. File system and native errors from the decision or the actions become a
 * retry, an abort or a failure instead of escaping.
 */
using System.Runtime.InteropServices;
using Autofac;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Decision;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Local;

/// <summary>
/// Base class for reconciliation operations.
/// Common reconciliation logic is shared between this and the initial scan operation.
/// </summary>
internal abstract class ReconcileBaseOperation<T> : Operation<T>
    where T : OperationInput
{
    /// <summary>
    /// Protected so that subclasses can use it, for example while building their snapshot; the
    /// other dependencies are private and are used only by the shared steps in this class.
    /// </summary>
    protected readonly IFileOperationWrapper _fileOperationWrapper;

    private readonly IOperationRequestor _requestor;
    private readonly IPlaceholderService _placeholderService;
    private readonly IFileOperationService _fileOperationService;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly ISyncBarrier _syncBarrier;
    private readonly IDebugDelayService _debugDelayService;
    protected ReconcileBaseOperation(
        IFileOperationWrapper fileOperationWrapper,
        IOperationRequestor requestor,
        IPlaceholderService placeholderService,
        IFileOperationService fileOperationService,
        IRalveRiaJournalNodeOperations nodeOperations,
        ISyncBarrier syncBarrier,
        IDebugDelayService debugDelayService,
        ILogger<ReconcileBaseOperation<T>> logger) : base(logger)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _requestor = requestor;
        _placeholderService = placeholderService;
        _fileOperationService = fileOperationService;
        _nodeOperations = nodeOperations;
        _syncBarrier = syncBarrier;
        _debugDelayService = debugDelayService;
    }

    /// <summary>
    /// Every exit path sets OperationResult exactly once. Each early return skips all later steps,
    /// so a retry raised by an inline action means that no dispatched operations are requested on
    /// this pass.
    /// </summary>
    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        var snapshotResult = await GetSnapshot(ct).ConfigureAwait(false);

        // Only a Ready result falls through. Skip becomes a NoOp, RetryLater becomes a two-second
        // retry, and any other subtype aborts with its type name, so the cast below cannot fail.
        switch (snapshotResult)
        {
            case SnapshotResult.Skip skip:
                _logger.LogDebug("Snapshot skipped: {Reason}", skip.Reason);
                OperationResult = Core.Operations.OperationResult.NoOp(skip.Reason);
                return;

            case SnapshotResult.RetryLater retry:
                _logger.LogInformation("Snapshot build deferred: {Reason} [FileId=`{FileId}`]", retry.Reason, Input.FileId);
                OperationResult = Core.Operations.OperationResult.RetryLater(retry.Reason, TimeSpan.FromSeconds(2));
                return;

            case not SnapshotResult.Ready:
                OperationResult = Core.Operations.OperationResult.Abort($"Unexpected snapshot result: {snapshotResult.GetType().Name}");
                return;
        }

        // Extract snapshot from Ready wrapper
        var snapshot = ((SnapshotResult.Ready)snapshotResult).Snapshot;

        // Store snapshot on operation for TUI visibility
        SetOperationData(snapshot);

        _logger.LogDebug(
            "[RECONCILE] `{FileId}` path=`{Path}` tracking=`{Tracking}` localChange=`{LocalChange}` remoteChange=`{RemoteChange}`",
            snapshot.Local?.FileId,
            snapshot.Local?.Path ?? "<gone>",
            snapshot.IsTracked,
            snapshot.LocalChangeType,
            snapshot.RemoteChangeType);

        // If the file has an excluded pin state and is no longer excluded by its filename,
        // clear the pin state before making any decisions. Without this, Windows keeps
        // files pinned on sync marked - even for normal files like cat.png - and
        // Explorer renders them with a sync marked badge that stale identity can't shed.
        // The guard on local.Size keeps this on legit-excluded files where reconcile's
        // PreJournal upload-kick is what actually unblocks the upload.
        var excludedPinLocal = snapshot.Local;
        // All four conditions must hold. A file with the excluded pin flag that is no longer
        // excluded by name is cleared when its size is at or below the limit, and left as it is
        // when its size is above the limit.
        if (excludedPinLocal is not null &&
            excludedPinLocal.IsPinStateExcluded &&
            !snapshot.IsExcluded &&
            excludedPinLocal.Size <= 10737418240L)
        {
            _logger.LogDebug("Clearing excluded pin state from `{FileId}`", excludedPinLocal.FileId);

            // The USN returned by the clear replaces the one in the snapshot, so the decision
            // works from the file's state after the change rather than the value captured before
            // it.
            var clearedUsn = _placeholderService.ClearExcludedPinState(excludedPinLocal.FileId);
            // AND with the complement removes only the PinStateExcluded bit and keeps every other
            // attribute, so the decision no longer sees the file as pin-excluded.
            var clearedAttributes = excludedPinLocal.Entry.Attributes & ~FileAttributesEx.PinStateExcluded;

            // The snapshot types are records, so the nested with-expressions rebuild Local and its
            // Entry instead of mutating the snapshot that was already stored.
            snapshot = snapshot with
            {
                Local = excludedPinLocal with
                {
                    Usn = clearedUsn,
                    Entry = excludedPinLocal.Entry with { Attributes = clearedAttributes },
                },
            };
        }

        DecisionResult decision;

        // IO and access-denied errors from the decision are treated as transient and retried after
        // two seconds. Any other exception propagates out of StartImpl.
        try
        {
            decision = await DecisionFunction.Decide(snapshot).ConfigureAwait(false);
        }
        catch (IOException ioEx)
        {
            _logger.LogWarning(ioEx, "Decide failed with IO error (likely sharing violation), scheduling retry");
            OperationResult = Core.Operations.OperationResult.RetryLater("decide IO error", TimeSpan.FromSeconds(2));
            return;
        }
        catch (UnauthorizedAccessException ex)
        {
            _logger.LogWarning(ex, "Decide failed with access denied (likely delete-pending file), scheduling retry");
            OperationResult = Core.Operations.OperationResult.RetryLater("decide access denied", TimeSpan.FromSeconds(2));
            return;
        }

        // Only non-NoOp decisions are logged at information level.
        if (decision.Outcome != DecisionOutcome.NoOp)
        {
            _logger.LogInformation("[DECISION] Decision: `{Outcome}` — `{Reason}` [FileId=`{FileId}`, NodeId=`{NodeId}`]",
                decision.Outcome, decision.Reason, snapshot.Local?.FileId, snapshot.Remote.CurrentNode?.NodeId);
        }

        // Accumulated with |= so that a true from any one action schedules a re-reconcile. The
        // await on the right-hand side still runs for every action, so later actions execute after
        // an earlier one asks for a new pass.
        var needsReReconcile = false;

        try
        {
            // Actions run strictly in order, each awaited before the next starts. An exception
            // stops the loop, and the remaining actions are not executed.
            foreach (var action in decision.InlineActions)
            {
                needsReReconcile |= await ExecuteInlineActionAsync(action, ct).ConfigureAwait(false);
            }
        }
        catch (DirectoryNotFoundException ex)
        {
            // Files were deleted in the meantime, let Directory reconciliation handle this.
            _logger.LogInformation(ex, "Inline action failed with Directory not found, skipping");
            {
                OperationResult = Core.Operations.OperationResult.Abort("Could not find directory, letting directory reconciliation handle this item");
                return;
            }
        }
        catch (IOException ex)
        {
            // DirectoryNotFoundException derives from IOException, so its catch must stay above
            // this one. Otherwise a missing directory would be retried here instead of aborted.
            _logger.LogWarning(ex, "Inline action failed with IO error, scheduling retry");
            OperationResult = Core.Operations.OperationResult.RetryLater("inline action IO error", TimeSpan.FromSeconds(2));
            return;
        }
        catch (UnauthorizedAccessException ex)
        {
            _logger.LogWarning(ex, "Inline action denied");
            // Unlike an access-denied error during Decide, a denied inline action is reported as a
            // failure and is not retried.
            OperationResult = Core.Operations.OperationResult.Failed("inline action permission denied");
            return;
        }
        catch (ExternalException ex)
        {
            // ExternalException is the base of native error types such as COMException, and these
            // are treated as transient.
            _logger.LogWarning(ex, "Inline action failed with native error, scheduling retry");
            OperationResult = Core.Operations.OperationResult.RetryLater("inline action native error", TimeSpan.FromSeconds(2));
            return;
        }

        // A re-reconcile takes precedence over the decision's own outcome. The one-second retry
        // lets a fresh snapshot be taken, and the dispatched operations of the stale decision are
        // dropped.
        if (needsReReconcile)
        {
            OperationResult = Core.Operations.OperationResult.RetryLater("One of inline actions requested re-reconciliation", TimeSpan.FromSeconds(1));
            return;
        }

        // Handle NoOp/Abort after inline actions (which may have confirmed or looped)
        if (decision.Outcome == DecisionOutcome.NoOp)
        {
            OperationResult = Core.Operations.OperationResult.NoOp(decision.Reason);
            return;
        }

        if (decision.Outcome == DecisionOutcome.Abort)
        {
            OperationResult = Core.Operations.OperationResult.Abort(decision.Reason);
            return;
        }

        // Each input is passed with this operation's id. Success is still reported when the list
        // is empty.
        foreach (var operationInput in decision.DispatchedOperations)
        {
            _logger.LogTrace("[DISPATCH] {OperationType} from decision for `{FileId}`", operationInput.GetType().Name, snapshot.Local?.FileId);
            _requestor.RequestSpecificOperation(operationInput, this.OperationId);
        }

        OperationResult = Core.Operations.OperationResult.Success(decision.Reason);
    }

    /// <summary>
    /// Gets a snapshot of local and remote state for the item.
    /// Called by StartImpl before any decision is made.
    /// Subclasses can override to add their own barrier checks before gathering state.
    /// </summary>
    protected abstract ValueTask<SnapshotResult> GetSnapshot(CancellationToken ct);

    /// <summary>
    /// Unknown action types fall through to a completed false, which does nothing and requests no
    /// new pass.
    /// </summary>
    private Task<bool> ExecuteInlineActionAsync(InlineAction action, CancellationToken ct)
    {
        return action switch
        {
            StripIdentityAction strip => ExecuteStripIdentity(strip, ct),
            RenameToConflictAction rename => ExecuteRenameToConflict(rename, ct),
            CreatePlaceholderAction create => ExecuteCreatePlaceholder(create, ct),
            UpdatePlaceholderAction update => ExecuteUpdatePlaceholder(update, ct),
            ConvertToPlaceholderAction convert => ExecuteConvertToPlaceholder(convert, ct),
            DeleteLocalAction delete => ExecuteDeleteLocal(delete, ct),
            RenameLocalAction rename => ExecuteRenameLocal(rename, ct),
            MarkNodeAction mark => ExecuteMarkNode(mark),
            SetExcludedPinStateAction setExcluded => ExecuteSetExcludedPinState(setExcluded),
            SetPinStateAction setPin => ExecuteSetPinState(setPin),
            _ => Task.FromResult(false),
        };
    }

    /// <summary>
    /// The synchronous pin-state call is wrapped in a completed task, and it never requests a
    /// re-reconcile.
    /// </summary>
    private Task<bool> ExecuteSetPinState(SetPinStateAction setPin)
    {
        _logger.LogDebug("[NTFS] SetPinState `{FileId}` -> {PinState}", setPin.FileId, setPin.PinState);
        _placeholderService.SetPinState(setPin.FileId, setPin.PinState);
        return Task.FromResult(false);
    }

    /// <summary>
    /// The barrier and the debug delay run after the strip, so they hold the operation at the point
    /// where the identity is already gone.
    /// </summary>
    private async Task<bool> ExecuteStripIdentity(StripIdentityAction strip, CancellationToken ct)
    {
        _logger.LogDebug("[NTFS] StripIdentity `{FileId}`", strip.FileId);
        await _placeholderService.StripIdentityAsync(strip.FileId, ct).ConfigureAwait(false);

        await _syncBarrier.CheckAsync(SyncBarrierPoint.FilterDetachDeferral, ct).ConfigureAwait(false);
        await _debugDelayService.DelayAsync(DebugDelayPoint.ReconcilePostIdentityStrip, ct).ConfigureAwait(false);

        // No re-reconcile needed — the strip is a terminal identity transition.
        return false;
    }

    private async Task<bool> ExecuteRenameToConflict(RenameToConflictAction rename, CancellationToken ct)
    {
        // Use a deconflicting path — the UserData node may already occupy the original path
        var deconflicted = _fileOperationWrapper.GetDeconflictingPath(rename.OriginalPath.ToString());
        _logger.LogDebug("[NTFS] RenameToConflict `{FileId}` → `{ConflictPath}`", rename.FileId, deconflicted);
        await _fileOperationService.RenameAsync(rename.FileId, deconflicted, ct).ConfigureAwait(false);

        return false;
    }

    private async Task<bool> ExecuteCreatePlaceholder(CreatePlaceholderAction create, CancellationToken ct)
    {
        // The barrier and the delay run before anything is created on disk.
        await _syncBarrier.CheckAsync(SyncBarrierPoint.ReconcileCreate, ct).ConfigureAwait(false);
        await _debugDelayService.DelayAsync(DebugDelayPoint.ReconcileCreatePlaceholder, ct).ConfigureAwait(false);

        // Use the local path's name if provided (conflict path),
        // otherwise keep the node's name so the filesystem actually shows the real remote name.
        var fileName = create.LocalFileName ?? create.Node.Name;

        // The node is renamed only when a local name is given, so the created placeholder carries
        // the same name as fileName. The two must agree, or the path built below would point at
        // the wrong entry.
        var node = create.LocalFileName is not null ? create.Node with { Name = create.LocalFileName } : create.Node;

        _logger.LogDebug(
            "[NTFS] CreatePlaceholder node={NodeId} `{NodeName}` in `{ParentPath}` localName=`{LocalName}`",
            create.Node.NodeId, create.Node.Name, create.ParentPath, create.LocalFileName);

        // The identity is derived from the unmodified node, not from the renamed copy.
        var nodeIdentity = create.Node.ToIdentity();

        // Create the placeholder
        await _placeholderService.CreateAsync(node, create.ParentPath, nodeIdentity, ct).ConfigureAwait(false);

        var createdPath = Path.Combine(create.ParentPath, fileName);
        // The file id is read back from the created path after creation because MarkNode needs it
        // to link the node to the file.
        var fileId = _fileOperationWrapper.GetFileId(createdPath);

        // Mark node→file relation
        await _nodeOperations.MarkNode(create.Node, new LocalNodeInfo { FileId = fileId }, localName: create.LocalFileName).ConfigureAwait(false);

        await _debugDelayService.DelayAsync(DebugDelayPoint.ReconcileCreateComplete, ct).ConfigureAwait(false);

        _logger.LogDebug("[NTFS] Created+Marked node={NodeId} `{NodeName}` → `{FileId}`", create.Node.NodeId, create.Node.Name, fileId);

        // The children are populated by a separate DirectoryScan operation keyed by the new file
        // id rather than inline, and its result does not affect this action's return value.
        if (create.PopulateChildren)
        {
            _requestor.RequestSpecificOperation(new DirectoryScanInput
            {
                FileId = fileId,
                DirectoryNode = create.Node,
            },
            OperationId);
        }

        return false;
    }

    private async Task<bool> ExecuteUpdatePlaceholder(UpdatePlaceholderAction update, CancellationToken ct)
    {
        await _syncBarrier.CheckAsync(SyncBarrierPoint.ReconcileUpdate, ct).ConfigureAwait(false);
        await _debugDelayService.DelayAsync(DebugDelayPoint.ReconcileUpdatePlaceholder, ct).ConfigureAwait(false);

        _logger.LogDebug("[NTFS] UpdatePlaceholder `{FileId}` node={NodeId} markInSync={MarkInSync}", update.FileId, update.Node.NodeId, update.MarkInSync);

        var identity = update.Node.ToIdentity();

        // The trailing arguments are the expected USN, whether to dehydrate, and whether to mark
        // the placeholder in sync. A false result means the placeholder was not updated as asked.
        var success = await _placeholderService.UpdateAsync(update.FileId, update.Node, identity, ct, update.Usn, update.Dehydrate, update.MarkInSync).ConfigureAwait(false);

        // This operation was "in-flight" when USN changed, do another reconciliation pass.
        if (!success)
        {
            // The message is logged only when MarkInSync was requested, but either way true is
            // returned, which StartImpl turns into a one-second RetryLater.
            if (update.MarkInSync)
            {
                _logger.LogInformation("Placeholder `{FileId}` USN changed, re-reconciliation needed", update.FileId);
            }

            return true;
        }

        return false;
    }

    private async Task<bool> ExecuteConvertToPlaceholder(ConvertToPlaceholderAction convert, CancellationToken ct)
    {
        await _syncBarrier.CheckAsync(SyncBarrierPoint.ReconcileConvert, ct).ConfigureAwait(false);
        await _debugDelayService.DelayAsync(DebugDelayPoint.ReconcileConvertToPlaceholder, ct).ConfigureAwait(false);

        _logger.LogDebug("[NTFS] ConvertToPlaceholder `{FileId}` node={NodeId}", convert.FileId, convert.Node.NodeId);

        var identity = convert.Node.ToIdentity();

        // MarkInSync is forwarded as given, and the result is never treated as needing another
        // pass.
        await _placeholderService.ConvertToPlaceholderAsync(convert.FileId, convert.Node, identity, ct, convert.MarkInSync).ConfigureAwait(false);

        return false;
    }

    private async Task<bool> ExecuteDeleteLocal(DeleteLocalAction delete, CancellationToken ct)
    {
        _logger.LogDebug("[NTFS] DeleteLocal `{FileId}`", delete.FileId);
        // The delete is addressed by file id, so it does not depend on the file's current path.
        await _fileOperationService.DeleteAsync(delete.FileId, ct).ConfigureAwait(false);

        return false;
    }

    private async Task<bool> ExecuteRenameLocal(RenameLocalAction rename, CancellationToken ct)
    {
        _logger.LogDebug("[NTFS] RenameLocal `{FileId}` → `{NewPath}`", rename.FileId, rename.NewPath);
        // NewPath is used exactly as given, unlike RenameToConflict, which first deconflicts its
        // target.
        await _fileOperationService.RenameAsync(rename.FileId, rename.NewPath, ct).ConfigureAwait(false);

        return false;
    }

    /// <summary>
    /// Names are compared ordinally, so LocalFileName "report.txt" against node name "report.TXT"
    /// passes "report.txt" on as the local name. Equal names pass null, and a null LocalFileName
    /// also yields null because string.Equals with one null operand is false.
    /// </summary>
    private async Task<bool> ExecuteMarkNode(MarkNodeAction mark)
    {
        // When the local file name differs from the node name (extension rename),
        // pass it through so Node MarkNode preserves it as LocalName instead of
        // clearing it. Without this, RestoreMissingCloudFilterState incorrectly
        // reports extension conflicts after restart.
        var localName = string.Equals(mark.LocalFileName, mark.Node.Name, StringComparison.Ordinal)
            ? null
            : mark.LocalFileName;

        _logger.LogDebug("[NTFS] MarkNode {NodeId} → `{FileId}` localName=`{LocalName}`", mark.Node.NodeId, mark.FileId, localName);
        await _nodeOperations.MarkNode(mark.Node, new LocalNodeInfo { FileId = mark.FileId }, localName: localName).ConfigureAwait(false);

        return false;
    }

    private Task<bool> ExecuteSetExcludedPinState(SetExcludedPinStateAction setExcluded)
    {
        _logger.LogDebug("[NTFS] SetExcludedPinState `{FileId}`", setExcluded.FileId);
        // This is the inverse of the clear done in StartImpl, and it never requests a
        // re-reconcile.
        _placeholderService.SetExcludedPinState(setExcluded.FileId);

        return Task.FromResult(false);
    }
}
