namespace EvriLix.SyncEngine.Core.Operations;

/// <summary>
/// Represents the result of an operation execution with a reason explaining the outcome.
/// Used to provide clear diagnostics for merge decisions, execution results, and error conditions.
/// </summary>
internal sealed record OperationResult
{
    /// <summary>
    /// The outcome of the operation execution.
    /// </summary>
    public required OperationOutcome Outcome { get; init; }

    /// <summary>
    /// Human-readable explanation of the result (e.g., "parent operation succeeded", "file not found", "retry in 30s").
    /// </summary>
    public required string Reason { get; init; }

    /// <summary>
    /// For RetryLater outcomes, the suggested delay before retrying. Null for other outcomes.
    /// </summary>
    public TimeSpan? RetryAfter { get; init; }

    /// <summary>
    /// Create a successful execution result.
    /// </summary>
    public static OperationResult Success(string reason) =>
        new() { Outcome = OperationOutcome.Success, Reason = reason };

    /// <summary>
    /// Create a no-op result (operation became redundant after merge/dedup check).
    /// </summary>
    public static OperationResult NoOp(string reason) =>
        new() { Outcome = OperationOutcome.NoOp, Reason = reason };

    /// <summary>
    /// Create an abort result (operation should not execute, e.g., parent/child failure).
    /// </summary>
    public static OperationResult Abort(string reason) =>
        new() { Outcome = OperationOutcome.Abort, Reason = reason };

    /// <summary>
    /// Create a retry-later result with optional delay suggestion.
    /// </summary>
    public static OperationResult RetryLater(string reason, TimeSpan? after = null) =>
        new() { Outcome = OperationOutcome.RetryLater, Reason = reason, RetryAfter = after };

    /// <summary>
    /// Create a failed result (unrecoverable error during execution).
    /// </summary>
    public static OperationResult Failed(string reason) =>
        new() { Outcome = OperationOutcome.Failed, Reason = reason };
}
