using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed class EvaluateDeleteRootOperation : Operation<EvaluateDeleteRootInput>
{
    private readonly IDeleteRootEvaluator _evaluator;
    private readonly IDeleteConsentHolder _consent;
    private readonly IDeclinedDeleteRestorer _restorer;
    private readonly IBlockedDeleteHolder _blocked;
    private readonly ILargeDeleteGuard _largeDeleteGuard;
    private readonly IDeleteRegister _deleteRegister;
    private readonly IFileOperationWrapper _fileOps;
    private readonly IOperationRequestor _requestor;
    private readonly IDeleteWakeBroker _wakeBroker;

    public EvaluateDeleteRootOperation(IDeleteRootEvaluator evaluator, IDeleteConsentHolder consent,
        IDeclinedDeleteRestorer restorer, IBlockedDeleteHolder blocked, ILargeDeleteGuard largeDeleteGuard,
        IDeleteRegister deleteRegister, IFileOperationWrapper fileOps, IOperationRequestor requestor,
        IDeleteWakeBroker wakeBroker, ILogger<EvaluateDeleteRootOperation> logger) : base(logger)
    {
        _evaluator = evaluator;
        _consent = consent;
        _restorer = restorer;
        _blocked = blocked;
        _largeDeleteGuard = largeDeleteGuard;
        _deleteRegister = deleteRegister;
        _fileOps = fileOps;
        _requestor = requestor;
        _wakeBroker = wakeBroker;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        // Every delete root must carry its backend id.
        FileId fileId = Input.FileId ?? throw new InvalidOperationException(
            $"A delete root from {Input.Origin} carried no FileId (node {Input.Node.NodeId})");

        DeleteRootVerdict verdict = await _evaluator.Evaluate(
            Input.Node, fileId, Input.ParentFileId, ct).ConfigureAwait(false);

        switch (verdict.Decision)
        {
            // The replica is still alive: nothing is deleted.
            case DeleteRootDecision.ReplicaAlive:
                // An entry that is no longer deleted must not stay listed as blocked, so every
                // terminal non-blocked verdict clears it.
                _blocked.Clear(fileId);
                _logger.LogInformation("Not deleting node {NodeId}: {Reason}",
                    Input.Node.NodeId, verdict.Reason);
                OperationResult = OperationResult.NoOp(verdict.Reason);
                return;

            // The parent that answers for this root takes care of it: nothing is deleted.
            case DeleteRootDecision.SuppressedByParent:
                _blocked.Clear(fileId);
                _logger.LogInformation("Not deleting node {NodeId}: {Reason}",
                    Input.Node.NodeId, verdict.Reason);
                OperationResult = OperationResult.NoOp(verdict.Reason);
                return;

            // The facts could not be established — decide again shortly. Nothing was deleted.
            case DeleteRootDecision.Retry:
                _logger.LogInformation("Delete of node {NodeId} not decided: {Reason}",
                    Input.Node.NodeId, verdict.Reason);
                // Retry leaves the blocked report untouched, since the blocker may still be there
                // when the decision runs again two seconds later.
                OperationResult = OperationResult.RetryLater(verdict.Reason, TimeSpan.FromSeconds(2));
                return;

            // Another item blocks the decision: wake when the blocker's USN changes, report the block and abort.
            case DeleteRootDecision.Blocked:
                // The wake is registered before the block is reported, so a USN change on the
                // blocker re-runs this same input and the aborted entry is retried.
                _wakeBroker.Register(DeleteWakeFactKey.UsnChanged(verdict.BlockingFileId), Input);
                _blocked.Report(new BlockedDelete
                {
                    FolderFileId = fileId,
                    Name = Input.Node.Name,
                    IsDirectory = Input.Node.NodeType == NodeType.Dir,
                    BlockerFileId = verdict.BlockingFileId
                });
                _logger.LogInformation("Delete of node {NodeId} blocked by `{BlockerFileId}`: {Reason}",
                    Input.Node.NodeId, verdict.BlockingFileId, verdict.Reason);
                OperationResult = OperationResult.Abort(verdict.Reason);
                return;

            // The tree is fully known and every part of it confirmed missing.
            case DeleteRootDecision.Safe:
                // Whatever blocked this entry before is gone, so the UI must not keep reporting it.
                _blocked.Clear(fileId);
                // The count passed on is the enumerated descendants plus the root itself, so a
                // folder with 3 enumerated nodes reports 4 destroyed.
                await Route(fileId, verdict.NodesEnumerated + 1, verdict.Absence)
                    .ConfigureAwait(false);
                return;

            // A decision this switch does not know fails loudly instead of falling through to a
            // delete.
            default:
                throw new InvalidOperationException(
                    $"Unknown delete-root decision `{verdict.Decision}`: {verdict.Reason}");
        }
    }

    /// <summary>
    /// Answers a confirmed-gone delete root.
    ///
    /// A decision the user declined restores the local replica. A confirmed decision makes the delete
    /// user-confirmed and is consumed once the delete is dispatched. A discovered root whose name is occupied
    /// is handed straight to the delete step; any other discovered root is held for the user to answer.
    /// Roots of the other origins may be held or parked by the large-delete guard before being dispatched.
    /// </summary>
    private async ValueTask Route(FileId fileId, int nodesDestroyed, ReplicaAbsence absence)
    {
        // A declined answer wins over every origin, including one a callback registered, and is
        // consumed only after the restore returns, so a failing restore leaves the decision for
        // the next pass.
        ConsentDecision? decision = _consent.DecisionFor(fileId);
        switch (decision)
        {
            case ConsentDecision.Declined:
                await _restorer.Restore(Input.Node).ConfigureAwait(false);
                _consent.ConsumeDecision(fileId);
                OperationResult = OperationResult.NoOp("declined by the user — restoring the local replica");
                return;
        }

        // A confirmed answer turns any origin into a user-confirmed one, so it skips the
        // unwitnessed hold and the large-delete guard below.
        DeleteOrigin origin = decision == ConsentDecision.Confirmed
            ? DeleteOrigin.UserConfirmed
            : Input.Origin;

        // A callback registered for this id witnesses a discovered removal.
        if (origin == DeleteOrigin.Discovered && _deleteRegister.OriginFor(fileId) is { } registered)
        {
            _logger.LogDebug("A {Origin} callback answered for `{FileId}`, so this discovery is not unwitnessed",
                registered, fileId);
            // A witnessed removal is treated with the origin of its callback, which may send it
            // into the large-delete guard instead of the user question.
            origin = registered;
        }

        // This check comes before the hold, so an occupied name is never put to the user; the
        // consent entry is deliberately not consumed here.
        if (origin == DeleteOrigin.Discovered
            && !string.IsNullOrEmpty(Input.Path) && _fileOps.ValidItemExists(Input.Path))
        {
            _logger.LogInformation("Not asking about node {NodeId}: something occupies its name, so the delete step decides",
                Input.Node.NodeId);
            // Straight to the delete step, consent left in place.
            _requestor.RequestSpecificOperation(new DeleteNodeInput
            {
                Node = Input.Node,
                Path = Input.Path,
                FileId = fileId,
                ParentOperationId = OperationId
            });
            OperationResult = OperationResult.Success("discovered — name occupied, handed to the delete step");
            return;
        }

        if (origin == DeleteOrigin.Discovered)
        {
            Hold(
                fileId,
                HeldDeleteQuestion.Unwitnessed,
                nodesDestroyed,
                absence,
                "unwitnessed — held for the user to answer");
            return;
        }

        // Only plain deletions, and moves out of the sync root whose replica is fully gone, face
        // the scale question; other origins dispatch directly.
        if (IsScaleQuestionOrigin(origin, absence))
        {
            switch (_largeDeleteGuard.Evaluate(Input, fileId, nodesDestroyed))
            {
                // A burst still in flight: nothing is asked before it settles, and the registered wake
                // retries this entry.
                case ScaleVerdict.Park:
                    _wakeBroker.Register(DeleteWakeFactKey.ScaleSettled(fileId), Input);
                    OperationResult = OperationResult.Abort("large delete — parked until the burst stops arriving");
                    return;
                // The burst settled: the user confirms the scale.
                case ScaleVerdict.Ask:
                    Hold(
                        fileId,
                        HeldDeleteQuestion.UserIntent,
                        nodesDestroyed,
                        absence,
                        "large delete — held for the user to confirm the scale");
                    return;
                // An ancestor deleted in the same burst already covers this root.
                case ScaleVerdict.Covered:
                    OperationResult = OperationResult.NoOp("covered by an ancestor deleted in the same burst");
                    return;
            }
        }

        // A verdict the guard does not match falls through here and the delete is dispatched.
        _requestor.RequestSpecificOperation(new DeleteNodeInput
        {
            Node = Input.Node,
            Path = Input.Path,
            FileId = fileId,
            ParentOperationId = OperationId
        });
        // The confirmation is spent at dispatch, never before.
        if (origin == DeleteOrigin.UserConfirmed)
        {
            _consent.ConsumeDecision(fileId);
        }

        OperationResult = OperationResult.Success($"{origin} — dispatching the delete");
    }

    /// <summary>
    /// The &amp;&amp; binds tighter than ||, so a Deleted origin qualifies whatever the absence is.
    /// </summary>
    private static bool IsScaleQuestionOrigin(DeleteOrigin origin, ReplicaAbsence absence)
    {
        return origin == DeleteOrigin.Deleted
            || origin == DeleteOrigin.MovedOutOfSyncRoot && absence == ReplicaAbsence.Gone;
    }

    /// <summary>
    /// Holds a root until the user's answer, waking on <see cref="DeleteWakeFactKey.ConsentAnswered"/>.
    /// </summary>
    private void Hold(FileId fileId, HeldDeleteQuestion question, int nodesDestroyed,
        ReplicaAbsence absence, string reason)
    {
        // The wake is registered even when the hold is a duplicate, so every waiting entry is
        // re-run once the user answers.
        _wakeBroker.Register(DeleteWakeFactKey.ConsentAnswered(fileId), Input);
        var added = _consent.TryHold(new HeldDeleteRequest
        {
            FileId = fileId,
            Name = Input.Node.Name,
            IsDirectory = Input.Node.NodeType == NodeType.Dir,
            Question = question,
            NodesDestroyed = nodesDestroyed,
            Absence = absence
        });
        OperationResult = OperationResult.Abort(added ? reason : reason + " (this absence is already held)");
    }
}

internal record EvaluateDeleteRootInput : OperationInput
{
    /// <summary>
    /// Required and nullable at once: the caller must set it, but null is still possible and makes
    /// the operation throw at start.
    /// </summary>
    public required override FileId? FileId { get; init; }
    public required Node Node;
    public required string Path;
    public required DeleteOrigin Origin;

    public FileId? ParentFileId { get; init; }

    public override string ToString() => $"NodeId={Node.NodeId}, Origin={Origin}";
}
