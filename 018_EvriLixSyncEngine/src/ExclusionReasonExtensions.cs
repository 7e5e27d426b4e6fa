using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Mapping from the internal <see cref="ExclusionReason"/> vocabulary to the user-facing
/// <see cref="UnsyncableReason"/> vocabulary.
/// </summary>
internal static class ExclusionReasonExtensions
{
    /// <summary>
    /// Maps an <see cref="ExclusionReason"/> to the <see cref="UnsyncableReason"/> surfaced to
    /// the user when the engine excludes the path, or <c>null</c> for other reasons.
    /// </summary>
    public static UnsyncableReason? ToUnsyncableReason(this ExclusionReason reason) => reason switch
    {
        ExclusionReason.ViewerNotInSync => UnsyncableReason.ViewerNotInSync,

        ExclusionReason.SyncRootStowaway => UnsyncableReason.NestedStowaway,

        ExclusionReason.SharedRootStowaway => UnsyncableReason.SharedRootStowaway,

        _ => null,
    };
}
