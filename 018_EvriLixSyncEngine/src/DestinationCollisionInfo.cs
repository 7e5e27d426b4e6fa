using EvriLix.Shared.Data;
namespace EvriLix.SyncEngine;

/// <summary>
/// Describes the (logical) node matched at a destination path.
/// </summary>
internal sealed record DestinationCollisionInfo
{
    /// <summary>The logical counterpart found at the destination path.</summary>
    public required Node Node { get; init; }

    /// <summary>
    /// True when the logical counterpart's own file is not present on disk.
    /// </summary>
    public required bool MarkedFileMissing { get; init; }
}
