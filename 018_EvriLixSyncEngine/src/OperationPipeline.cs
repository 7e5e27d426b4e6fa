using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.SyncEngine;

/// <summary>
/// The execution stage of the operation flow: admission (deduplication, retry bookkeeping) followed
/// by dispatch and post-processing. This is where the operation flow can request another operation:
/// it can dispatch an operation with a parent operation id, retry a failed one, or request a pause.
/// Owns the debug sink and delay, the sync barrier, exception handling and the post-operation
/// notification.
/// </summary>
internal sealed class OperationPipeline : IOperationRequestor
{
    private readonly IOperationFactory _operationFactory;
    private readonly IOperationDispatcher _dispatcher;
    private readonly OperationDeduplicator _deduplicator;
    private readonly IDeleteRegister _deleteRegister;
    private readonly RetryQueue _retryQueue;
    private readonly IUnsyncableFileTracker _unsyncableTracker;
    private readonly OperationSpinDetector _spinDetector;
    private readonly PendingWork _pendingWork;
    private readonly ISyncBarrier _syncBarrier;
    private readonly IDebugDelayService _debugDelayService;
    private readonly IOperationDebugSink _debugSink;
    private readonly IExceptionHandler<OperationPipeline> _exceptionHandler;
    private readonly ILogger<OperationPipeline> _logger;

    private readonly Subject<PauseReason> _pauseRequested = new();
    private CancellationTokenSource _pauseCts = new();

    public OperationPipeline(IOperationFactory operationFactory, IOperationDispatcher dispatcher, OperationDeduplicator deduplicator,
        IDeleteRegister deleteRegister, RetryQueue retryQueue, IUnsyncableFileTracker unsyncableTracker, OperationSpinDetector spinDetector,
        PendingWork pendingWork, ISyncBarrier syncBarrier, IDebugDelayService debugDelayService,
        IOperationDebugSink debugSink, IExceptionHandler<OperationPipeline> exceptionHandler, ILogger<OperationPipeline> logger)
    {
        _operationFactory = operationFactory;
        _dispatcher = dispatcher;
        _deduplicator = deduplicator;
        _deleteRegister = deleteRegister;
        _retryQueue = retryQueue;
        _unsyncableTracker = unsyncableTracker;
        _spinDetector = spinDetector;
        _pendingWork = pendingWork;
        _syncBarrier = syncBarrier;
        _debugDelayService = debugDelayService;
        _debugSink = debugSink;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    /// <inheritdoc />
    public Observable<PauseReason> PauseRequested => _pauseRequested;

    /// <summary>
    /// Whether any retried identity is due within the next <paramref name="threshold" />. Lets the pause
    /// path keep sweeping through an error-backoff window rather than stopping until the next change.
    /// </summary>
    public bool HasImminentRetries(TimeSpan threshold) => _retryQueue.HasImminentRetries(threshold);

    /// <summary>
    /// Cancels the tokens of the in-flight dispatched operations — operations started with a pause
    /// token — so a pause can actually stop the work in flight.
    /// </summary>
    public void CancelInFlight()
    {
        _pauseCts.Cancel();
    }

    /// <summary>
    /// Replaces the pause token source with a fresh, un-cancelled one so operations dispatched after a
    /// pause can run.
    /// </summary>
    public void ResetInFlight()
    {
        // Cancelled sources are never reused. Operations already started keep the old token, which
        // stays cancelled. Work dispatched from here on gets the new one.
        _pauseCts.Dispose();
        _pauseCts = new CancellationTokenSource();
    }

    /// <summary>
    /// Clears the per-run admission state — the retry queue, the dedup tables and the spin detector —
    /// so the next run / resume starts with a clean slate.
    /// </summary>
    public void ClearAdmissionState()
    {
        _retryQueue.Clear();
        _deduplicator.Clear();
        _spinDetector.Clear();
    }

    /// <summary>
    /// Clears the per-run debug waiting tree while leaving the action audit.
    /// </summary>
    public void ClearWaiting() => _debugSink.ClearWaiting();

    /// <summary>
    /// Runs a dequeued operation to a settled outcome, then records the outcome. Failures of the
    /// operation are handled here, so one broken operation cannot take down the queue.
    /// </summary>
    public async Task RunAndSettle(QueuedOperationRequest request)
    {
        var slotsReleased = false;
        StartableOperation? operation = null;
        try
        {
            // Materialize the operation here and start it with the pause token; run its
            // post-processing when it settles. The finally block releases it only after post-processing.
            operation = _operationFactory.CreateOperation(request.Input);
            _debugSink.RecordStarted(request, operation);
            var outcome = await StartWithPauseToken(operation).ConfigureAwait(false);

            // Terminal failures are skipped because the operation or the retry queue has already
            // logged them as a policy decision. Reporting them here would count them twice.
            if (outcome.Outcome == OperationOutcome.Failed &&
                outcome.FailureKind is not FailureKind.Terminal)
            {
                // A real failure nobody classified — report it. (Terminal ones are policy
                // decisions logged by the operation or the retry queue.)
                _exceptionHandler.HandleAsError(
                    outcome.Exception ?? new OperationFailedException($"{operation.OperationName} failed: {outcome.Reason}"),
                    $"Unclassified operation failure in {operation.OperationName}", false);
            }

            var identity = ItemIdentity.From(request.Input);

            var outcomeIdentity = identity;
            if (outcome.DiscoveredFileId is { } discovered)
            {
                // A FileId the operation discovered fills in an identity that lacked one, so the
                // retry and heal bookkeeping below can key on it. A FileId the input already
                // carried wins. With no input identity at all, the discovered FileId alone becomes
                // the identity.
                outcomeIdentity = outcomeIdentity switch
                {
                    { FileId: not null } => outcomeIdentity,
                    { } known            => known with { FileId = discovered },
                    null                 => ItemIdentity.FromFileId(discovered),
                };
            }

            // The outcome is recorded only after the sync barrier and the debug delay; a
            // cancellation while waiting on them skips the recording.
            await _syncBarrier.CheckAsync(SyncBarrierPoint.NotificationSignal).ConfigureAwait(false);
            await _debugDelayService.DelayAsync(DebugDelayPoint.NotificationSignal).ConfigureAwait(false);

            // A RetryLater outcome names its identity in the outcome itself.
            if (outcome.Outcome == OperationOutcome.RetryLater && outcomeIdentity is { } retryIdentity)
            {
                _logger.LogTrace("[RETRY] Queuing retry for `{Identity}`: {Reason}", retryIdentity, outcome.Reason);

                // The attempt budget depends on the failure kind, so different kinds of failure
                // give up after different numbers of attempts.
                var budget = ErrorPolicy.AttemptBudget(outcome.FailureKind);

                // A false return means the identity has used up its attempt budget and no further
                // retry is scheduled.
                if (!_retryQueue.Enqueue(retryIdentity, this,
                        preferredBackoff: outcome.RetryAfter, maxAttempts: budget, request.OperationType,
                        origin: (request.Input as EvaluateDeleteRootInput)?.Origin))
                {
                    if (outcome.FailureKind == FailureKind.FileInUse)
                    {
                        // The holder always settles — the next change or scan picks the
                        // identity back up, so muting is safe and the incident is dropped.
                        _logger.LogInformation(
                            "[RETRY] Giving up on `{Identity}` while another process holds it: {Reason}. The next change or scan picks it up",
                            retryIdentity, outcome.Reason);
                    }
                    else
                    {
                        _logger.LogWarning("[RETRY] Limit exceeded for `{Identity}`: {Reason} — reporting SyncFailed",
                            retryIdentity, outcome.Reason);

                        // FileId is wire-side metadata: a reported SyncFailed for an identity
                        // that never learned its FileId would go nowhere.
                        if (retryIdentity.FileId is { } failedFileId)
                            _unsyncableTracker.Report(failedFileId, UnsyncableReason.SyncFailed);
                    }
                }
            }
            else if (outcome.Outcome == OperationOutcome.RetryLater)
            {
                _logger.LogWarning("[RETRY] Dropped retry for {Operation}, input carries no FileId or node: {Reason}",
                    operation.OperationName, outcome.Reason);
            }
            else if (outcome.Outcome == OperationOutcome.Applied && outcomeIdentity is { } healer)
            {
                // Report the flush so it clears the unsyncable backoff of this identity.
                // Read-only queries (`ResolvesItsOwnRetry`) are excluded: they change nothing, so
                // they must not clear the backoff of whatever still contends for the same identity.
                if (!operation.ResolvesItsOwnRetry)
                    _retryQueue.MarkHealedBy(outcomeIdentity, request.OperationType);
            }

            // The last step: let the deduplicator release whatever this operation held.
            ReleaseSlots(outcome.Outcome);
        }
        catch (OperationCanceledException)
        {
            // Cancellation comes from the pause token or the barrier/delay waits. It is logged
            // rather than reported, and the finally block still releases the claims.
            _logger.LogDebug("Post-processing cancelled for {Operation}", request.OperationName);
        }
        catch (Exception ex)
        {
            // A null operation means the factory or RecordStarted threw before anything ran. No
            // operation exists to answer an acknowledged callback, so it is answered here with the
            // failure.
            if (operation is null &&
                request.Input is IAckRequiredInput ackInput)
            {
                TryAnswerCallback(ackInput.CallbackDataToAck, ex, "operation could not be dispatched");
            }

            _exceptionHandler.HandleAsError(ex,
                operation is null
                    ? $"Could not dispatch {request.OperationName}"
                    : $"Failed to settle {operation.OperationName} after it finished");
        }
        finally
        {
            // Runs on every exit path, including a cancellation or an exception before the settled
            // path released anything. Abort is passed because no settled outcome is known here;
            // after a normal settle the slotsReleased flag turns this into a no-op.
            ReleaseSlots(OperationOutcome.Abort);
            // Disposed only after post-processing and the slot release, which still read the
            // operation's name and ResolvesItsOwnRetry.
            operation?.Dispose();
            // Balances the Increment made in Admit once the request was queued, so every admitted
            // request is counted down exactly once, whether it ran, failed or was cancelled.
            _pendingWork.Decrement();
        }

        // Releases the dedup claim and the journal claim this operation holds — once. Idempotent
        // because both the settled path and the finally block call it.
        void ReleaseSlots(OperationOutcome outcome)
        {
            // Guards against a second release. A double Unregister could trigger a duplicate
            // re-reconciliation or release a claim taken by a later operation.
            if (slotsReleased)
            {
                return;
            }

            slotsReleased = true;

            var input = request.Input;

            if (!SkipsDedup(input) &&
                ItemIdentity.From(input) is { } dedupIdentity)
            {
                // Pass the outcome so the deduplicator decides whether the release calls for a
                // re-reconciliation.
                if (_deduplicator.Unregister(dedupIdentity, OperationDeduplicator.DedupClassOf(request.OperationType), outcome))
                {
                    // A file the delete register records as dead has nothing left to reconcile.
                    // Requesting one would only dispatch work against a vanished item.
                    if (IsConfirmedDead(dedupIdentity))
                    {
                        _logger.LogTrace("[DEDUP] Skipping re-reconciliation for `{Identity}`: the file is gone",
                            dedupIdentity);
                    }
                    else
                    {
                        _logger.LogTrace("[DEDUP] Re-reconciliation triggered for `{Identity}`", dedupIdentity);
                        RequestReconcile(dedupIdentity, "Dedup re-reconciliation");
                    }
                }
            }

            if (input is JournalChangeNotificationInput journalInput &&
                _deduplicator.UnregisterJournal(journalInput.JournalId))
            {
                _logger.LogTrace("[JOURNAL-DEDUP] Rerun triggered for `{JournalId}`", journalInput.JournalId);
                // The journal rerun goes through Admit like any other request. It reads the latest
                // journal position, so any notifications deduplicated while this one ran are
                // covered.
                RequestSpecificOperation(new JournalChangeNotificationInput { JournalId = journalInput.JournalId });
            }
        }
    }

    // ───────────────────────────────────── Pause ─────────────────────────────────────

    /// <summary>
    /// Starts a dispatched operation with the pause token so a running operation can stop on pause.
    /// </summary>
    private Task<OperationResult> StartWithPauseToken(StartableOperation operation) => operation.Start(_pauseCts.Token);

    // Callback hydrations never take the per-item dedup claim.
    private static bool SkipsDedup(OperationInput input) => input is CallbackHydrateInput;

    /// <summary>
    /// Whether the file this identity names is recorded as dead by the delete register. A data query,
    /// deliberately outside the operation layer.
    /// </summary>
    private bool IsConfirmedDead(ItemIdentity identity) => identity.FileId is { } fileId && _deleteRegister.IsDead(fileId);

    /// <summary>
    /// Requests a reconcile for a specific item — by <see cref="FileId"/> when the identity carries
    /// one, by its <see cref="Node"/> otherwise — the pipeline way to (re)check one identity. A no-op
    /// when the identity carries neither.
    /// </summary>
    private void RequestReconcile(ItemIdentity identity, string reason)
    {
        if (identity.FileId is { } fileId)
        {
            RequestSpecificOperation(new ReconcileFromLocalInput { FileId = fileId, Reason = reason });
        }
        else if (identity.Node is { } node)
        {
            RequestSpecificOperation(new ReconcileFromRemoteInput { Node = node, Reason = reason });
        }
    }

    public void RequestPause(PauseReason reason)
    {
        _logger.LogWarning("Pause requested by operation: {Reason}", reason);
        _pauseRequested.OnNext(reason);
    }

    public bool TrySuppressRedundantReconcile(FileId fileId)
    {
        return _deduplicator.TrySuppressRedundantReconcile(fileId);
    }

    public bool TryClaimFileId(OperationInput input, FileId fileId, Type operationType)
    {
        // With no identity from the input, the default ItemIdentity is passed as the claimant.
        return _deduplicator.TryClaimFileId(ItemIdentity.From(input).GetValueOrDefault(), fileId, operationType);
    }

    public void ClaimNodeKey(OperationInput input, RemoteNodeKey nodeKey, Type operationType)
    {
        _deduplicator.ClaimNodeKey(ItemIdentity.From(input).GetValueOrDefault(), nodeKey, operationType);
    }

    public bool TryDeferToItemHolder(FileId fileId, Type ownOperationType)
    {
        return _deduplicator.TryDeferToItemHolder(fileId, ownOperationType);
    }

    public bool TryDeferToNodeHolder(RemoteNodeKey nodeKey)
    {
        return _deduplicator.TryDeferToNodeHolder(nodeKey);
    }

    public void MarkRetryResolved(OperationInput input, FileId? measuredFileId)
    {
        var identity = ItemIdentity.From(input);

        if (measuredFileId is { } measured)
        {
            // The measured FileId is merged with the known identity so the retry entry can be
            // matched whichever key it was queued under.
            identity = identity is { } known
                ? ItemIdentity.Merge(ItemIdentity.FromFileId(measured), known)
                : ItemIdentity.FromFileId(measured);
        }

        _retryQueue.MarkResolved(identity);
    }

    public bool TryClaimContentTransfer(FileId fileId, Guid operationId)
    {
        return _deduplicator.TryClaimContentTransfer(fileId, operationId);
    }

    public void ReleaseContentTransfer(FileId fileId, Guid operationId)
    {
        _deduplicator.ReleaseContentTransfer(fileId, operationId);
    }

    /// <summary>
    /// Answers a callback with a failure when its operation could not be dispatched. A dropped
    /// callback would otherwise leave the filesystem side waiting on a reply that never comes.
    /// </summary>
    private void TryAnswerCallback(CallbackData data, Exception failure, string reason)
    {
        try
        {
            // A failed answer is only logged. Throwing here would replace the original dispatch
            // failure in the caller's catch.
            CallbackResponder.RespondToCallback(data, failure);
            _logger.LogWarning("CB_NAK for `{FileId}`: {Reason}", data.FileId, reason);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not answer the callback for `{FileId}`", data.FileId);
        }
    }

    public void RequestSpecificOperation<TInput>(TInput input, Guid? parentOperationId = null)
        where TInput : OperationInput
    {
        try
        {
            Admit(input, parentOperationId);
        }
        catch (Exception ex)
        {
            // A cancelled dispatch still reaches the callback answer below, so an acknowledged
            // input is never left without a reply.
            if (ex is OperationCanceledException)
            {
                _logger.LogDebug("Dispatch of {Type} cancelled", typeof(TInput).Name);
            }
            else
            {
                // Each caller presumes the dispatch succeeded, so a failed dispatch is reported
                // rather than dropped silently.
                _exceptionHandler.HandleAsError(ex, $"Could not dispatch {typeof(TInput).Name}");
            }

            // The callback must be answered even when the op was dropped here, or the filesystem
            // side keeps waiting for a reply. NAK with the dispatch failure.
            if (input is IAckRequiredInput ackInput)
            {
                TryAnswerCallback(ackInput.CallbackDataToAck, ex, "operation could not be dispatched");
            }
        }
    }

    private void Admit<TInput>(TInput input, Guid? parentOperationId) where TInput : OperationInput
    {
        // Only a given parent id is written. A null argument keeps any parent id the input already
        // carries.
        if (parentOperationId is not null)
        {
            input.ParentOperationId = parentOperationId;
        }

        _logger.LogTrace("[DISPATCH] Requesting {Type} {Input}", typeof(TInput).Name, input);

        // A pause drops new work at the door. Acknowledged inputs are the exception: their
        // callback must be answered by the operation, because the filesystem side waits on
        // that answer — dropping the input here would leave it stuck.
        if (_pauseCts.IsCancellationRequested && input is not IAckRequiredInput)
        {
            _logger.LogTrace("[DISPATCH] Dropping {Type} — pause in flight", typeof(TInput).Name);
            return;
        }

        // Spin detection: track operations by FileId. Callback hydrations and acknowledged
        // operations are exempt.
        if (input.FileId is { } spinFileId && input is not (CallbackHydrateInput or IAckRequiredInput))
        {
            if (_spinDetector.Track(spinFileId))
            {
                // A spinning FileId is handed to the retry queue instead of running now.
                if (!_retryQueue.Enqueue(spinFileId, this))
                {
                    _exceptionHandler.HandleAsError(
                        new OperationSpinException(
                            $"`{spinFileId}` tripped spin detector AND exceeded RetryQueue max — " +
                            "abandoning further retries for this FileId."));

                    _unsyncableTracker.Report(spinFileId, UnsyncableReason.SyncFailed);
                }

                return;
            }
        }

        // A change to an item is news for the retry queue: nudge it on the admit path.
        if (ItemIdentity.From(input) is { } admittedItem)
        {
            _retryQueue.TryNudge(admittedItem);
        }

        var journalInput = input as JournalChangeNotificationInput;
        // Only one notification per journal is in flight. A duplicate returns without taking any
        // per-item claim, so there is nothing to roll back.
        if (journalInput is not null &&
            !_deduplicator.TryRegisterJournal(journalInput.JournalId))
        {
            // The previously started counterpart for this journal hasn't settled; it reruns on
            // success, which reads the latest journal position anyway.
            return;
        }

        Type? dedupType = null;
        var pendingIncremented = false;

        try
        {
            var type = OperationFactory.GetOperationType(input);

            if (!SkipsDedup(input) &&
                ItemIdentity.From(input) is { } identity)
            {
                var dedupClass = OperationDeduplicator.DedupClassOf(type);

                // A rejected registration means another operation of the same dedup class already
                // holds this identity. That holder's release decides whether a re-reconciliation
                // follows.
                if (!_deduplicator.TryRegister(identity, dedupClass))
                {
                    // A deduplicated acknowledged request is answered right away; a delete
                    // callback is refused.
                    if (input is IAckRequiredInput rejectedAck)
                    {
                        _logger.LogTrace("[DEDUP] Rejecting deduped {Type} callback for `{Identity}`",
                            typeof(TInput).Name, identity);

                        // Only a delete callback is answered with a failure, so the filesystem
                        // side refuses the delete. Any other deduplicated callback gets a success
                        // answer.
                        Exception? reopenSpillRace = input is DeleteCallbackInput
                            ? new InvalidOperationException("Operation already in progress")
                            : null;

                        CallbackResponder.RespondToCallback(rejectedAck.CallbackDataToAck,
                            reopenSpillRace);
                    }

                    // The journal claim taken above must be dropped, or later notifications for
                    // this journal would be rejected indefinitely.
                    ReleaseJournalClaim(journalInput);

                    return;
                }

                // Set only after TryRegister succeeds, so the catch below unregisters only claims
                // this call actually took.
                dedupType = OperationDeduplicator.DedupClassOf(type);
            }

            var request = new QueuedOperationRequest
            {
                FileId = input.FileId,
                Input = input,
                OperationType = type,
            };

            _debugSink.RecordRequested(request);
            // Incremented before the hand-off. RunAndSettle decrements in its finally and may run
            // on another thread before TryEnqueue returns.
            _pendingWork.Increment();
            pendingIncremented = true;

            if (!_dispatcher.TryEnqueue(request))
            {
                // Backpressure: run the operation on the thread pool instead of the dispatcher queue.
                _ = Task.Run(() => RunAndSettle(request));
            }
        }
        catch
        {
            // Undoes only the steps this call completed, in reverse order, then rethrows so
            // RequestSpecificOperation reports the failure and answers any callback.
            if (pendingIncremented)
            {
                _pendingWork.Decrement();
            }

            if (dedupType is not null &&
                ItemIdentity.From(input) is { } identity)
            {
                _deduplicator.Unregister(identity, dedupType, OperationOutcome.Abort);
            }

            ReleaseJournalClaim(journalInput);

            throw;
        }
    }

    private void ReleaseJournalClaim(JournalChangeNotificationInput? journalInput)
    {
        if (journalInput is not null)
        {
            _deduplicator.UnregisterJournal(journalInput.JournalId);
        }
    }
}
