using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Access lookup result for remote-content operations. Unavailable access defers the journal item
/// for a later cycle with explicit pending evidence. Not applicable means the operation has no
/// journal access constraint.
/// </summary>
internal abstract record AccessResolution
{
    /// <summary>
    /// Carries the access the lookup found, so the caller can apply the journal's constraint to
    /// this operation.
    /// </summary>
    internal sealed record Resolved(JournalAccess Access) : AccessResolution;

    /// <summary>
    /// Holds no data; it stands only for the case where no journal access constraint applies.
    /// </summary>
    internal sealed record NotApplicable : AccessResolution;

    /// <summary>
    /// Keeps the journal id so the deferred item can name which journal's access is still pending.
    /// </summary>
    internal sealed record Unavailable(Guid JournalId) : AccessResolution;
}
