/*
 * Declares placeholder healing: a HealPlan pairs a HealAction with an optional node and a reason,
 * and a HealOutcome reports whether work was dispatched or not needed.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Models;

namespace EvriLix.SyncEngine.Contracts;

internal enum HealAction
{
    None,
    Reconcile,
    Recreate
}

internal readonly record struct HealPlan(HealAction Action, Node? Node, string Reason)
{
    /// <summary>
    /// Shared no-op plan with no node and an empty reason.
    /// </summary>
    public static readonly HealPlan None = new(HealAction.None, null, "");
}

internal enum HealOutcome
{
    NotNeeded,
    Dispatched
}

internal interface IPlaceholderHealer
{
    Task<HealOutcome> HealAsync(FileId fileId, FileIdentityV4 identity, CancellationToken ct);

    /// <summary>
    /// Produces a HealPlan that ExecuteAsync can act on; knownPlaceholderSize may be null.
    /// </summary>
    Task<HealPlan> DiagnoseAsync(
        FileId fileId,
        FileIdentityV4 identity,
        long? knownPlaceholderSize,
        CancellationToken ct);

    Task<HealOutcome> ExecuteAsync(FileId fileId, HealPlan plan, CancellationToken ct);
}
