using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Operation that answers a filter-manager callback (delete, property set) — subclasses decide the
/// answer via <see cref="RespondOk"/>/<see cref="RespondError"/>, the shared contract sends the answer
/// and guards against answering twice.
/// </summary>
/// <typeparam name="TInput">Input type.</typeparam>
internal abstract class AckCallbackOperation<TInput> : Operation<TInput>
    where TInput : OperationInput
{
    /// <inheritdoc cref="Operation{TInput}(ILogger)"/>
    protected AckCallbackOperation(ILogger logger)
        : base(logger)
    {
    }

    /// <summary>
    /// Callback the operation must answer; <see langword="null"/> when there is nothing to answer.
    /// </summary>
    protected abstract CallbackData CallbackToAnswer { get; }

    /// <summary>
    /// Name of the callback for log lines.
    /// </summary>
    protected abstract string CallbackName { get; }

    /// <summary>
    /// The body, answering the callback as it goes — see <see cref="RespondOk"/> and
    /// <see cref="RespondError"/>.
    /// </summary>
    protected abstract ValueTask RunCallback(CancellationToken ct);

    /// <summary>
    /// True after a <see cref="RespondOk"/>/<see cref="RespondError"/> called from the body answered the
    /// callback.
    /// </summary>
    protected bool Answered { get; private set; }

    /// <inheritdoc />
    protected sealed override async ValueTask StartImpl(CancellationToken ct)
    {
        try
        {
            // Any exception from the body rejects the callback before it propagates; if the body
            // already answered, that rejection is dropped with a warning.
            await RunCallback(ct).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            RespondError("unhandled exception", e);
            throw; // still mark the operation as faulted
        }

        // A body that never decides still gets the callback rejected.
        if (CallbackToAnswer is not null && !Answered)
        {
            // A body that returns without answering is faulted here as well, so a missing decision
            // is both rejected and reported.
            var e = new CallbackNotAnsweredException(OperationName + " finished without answering its "
                                                     + CallbackName + " callback");
            RespondError("operation sent no answer", e);
            throw e;
        }
    }

    /// <summary>
    /// Approves the callback, exactly once. Repeated calls are ignored but logged.
    /// </summary>
    protected void RespondOk(string reason)
    {
        // The claim is set before sending, so a failed send still counts as answered and no second
        // answer is tried.
        if (!TryClaimAnswer(reason))
            return;
        // A failed send must not fault the operation.
        if (TrySendResponse(null))
            _logger.LogDebug("CB_ACK {Callback} for `{FileId}`: {Reason}", CallbackName, Input.FileId, reason);
    }

    /// <summary>
    /// Rejects the callback with a status derived from <paramref name="failure"/>, exactly once.
    /// Repeated calls are ignored but logged.
    /// </summary>
    protected void RespondError(string reason, Exception failure, SyncStatus? syncStatus = null)
    {
        if (!TryClaimAnswer(reason))
            return;
        // A failed send must not fault the operation.
        if (TrySendResponse(failure, syncStatus))
            _logger.LogWarning("CB_NAK {Callback} for `{FileId}`: {Reason}, status={Status}", CallbackName, Input.FileId, reason,
                CloudFilterHelper.StatusFrom(failure));
    }

    /// <summary>
    /// Claims the callback's answer for a decision whose answer already went out through another path,
    /// without sending anything.
    /// </summary>
    protected void MarkAnswered(string reason)
    {
        // Uses the same single-answer claim as RespondOk and RespondError, so a later real answer
        // is dropped.
        if (!TryClaimAnswer(reason))
            return;
        _logger.LogDebug("CB_ACK {Callback} for `{FileId}`: {Reason}", CallbackName, Input.FileId, reason);
    }

    /// <summary>
    /// Sends the answer to the filter manager for the callback.
    /// </summary>
    protected virtual void SendResponse(Exception? failure, SyncStatus? syncStatus)
        => CallbackResponder.RespondToCallback(CallbackToAnswer, failure, syncStatus);

    /// <summary>
    /// Sends the answer, absorbing a failure as a logged warning —
    /// one unanswered callback must not fault the whole operation. Returns whether the answer was sent.
    /// </summary>
    private bool TrySendResponse(Exception? failure, SyncStatus? syncStatus = null)
    {
        try
        {
            SendResponse(failure, syncStatus);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Could not answer the {Callback} callback for `{FileId}`", CallbackName, Input.FileId);
            return false;
        }
    }

    private bool TryClaimAnswer(string reason)
    {
        // A null callback makes every answer a no-op that logs nothing.
        if (CallbackToAnswer is null)
            return false;

        if (Answered)
        {
            _logger.LogWarning("Dropping a second {Callback} answer for `{FileId}`: {Reason}", CallbackName, Input.FileId, reason);
            return false;
        }

        // The flag is set before any send, so a concurrent or repeated attempt is refused even
        // when the send then fails.
        Answered = true;
        return true;
    }
}
