/*
 * Immutable result of an operation. The static factories set Outcome and Reason for each outcome,
 * with RetryAfter set only by RetryLater and FailureKind only by Failed. DiscoveredFileId is
 * filled in afterwards by a with-expression in Operation.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed record OperationResult
{
    public required OperationOutcome Outcome { get; init; }
    public required string Reason { get; init; }
    public TimeSpan? RetryAfter { get; init; }
    public Exception? Exception { get; init; }
    public FailureKind? FailureKind { get; init; }
    public FileId? DiscoveredFileId { get; init; }

    public static OperationResult Success(string reason) => new()
    {
        Reason = reason,
        Outcome = OperationOutcome.Success,
    };

    public static OperationResult NoOp(string reason) => new()
    {
        Reason = reason,
        Outcome = OperationOutcome.NoOp,
    };

    public static OperationResult Abort(string reason) => new()
    {
        Reason = reason,
        Outcome = OperationOutcome.Abort,
    };

    public static OperationResult RetryLater(string reason, TimeSpan? after = null) => new()
    {
        Reason = reason,
        Outcome = OperationOutcome.RetryLater,
        RetryAfter = after,
    };

    /// <summary>
    /// Operation logs a failure with a null kind at Error, the same as a non-terminal kind.
    /// </summary>
    public static OperationResult Failed(string reason, FailureKind? kind = null) => new()
    {
        Reason = reason,
        Outcome = OperationOutcome.Failed,
        FailureKind = kind,
    };
}
