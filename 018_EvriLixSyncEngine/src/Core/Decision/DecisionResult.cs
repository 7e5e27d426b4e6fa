using System.Collections.Generic;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// What <see cref="DecisionFunction"/> decided for one item: the inline actions the reconcile
/// operation runs first, then the operations it dispatches when the outcome is Success.
/// </summary>
internal sealed record DecisionResult
{
    public required DecisionOutcome Outcome { get; init; }

    public required string Reason { get; init; }

    public IReadOnlyList<InlineAction> InlineActions { get; init; } = [];

    public IReadOnlyList<OperationInput> DispatchedOperations { get; init; } = [];

    /// <summary>
    /// Nothing is dispatched; inline actions, if any, still run.
    /// </summary>
    public static DecisionResult NoOp(string reason, params InlineAction[] actions) =>
        new() { Outcome = DecisionOutcome.NoOp, Reason = reason, InlineActions = actions };

    public static DecisionResult Abort(string reason) =>
        new() { Outcome = DecisionOutcome.Abort, Reason = reason };

    public static DecisionResult Success(string reason, IReadOnlyList<InlineAction> actions,
        params OperationInput[] dispatched) =>
        new() { Outcome = DecisionOutcome.Success, Reason = reason, InlineActions = actions, DispatchedOperations = dispatched };
}
