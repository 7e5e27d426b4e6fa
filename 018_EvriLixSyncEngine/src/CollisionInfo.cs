using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Describes the file that currently sits in a local target path when the
/// destination is blocked by another file.
/// </summary>
internal sealed record CollisionInfo
{
    /// <summary>The 128-bit local fileId of the occupant at the destination path.</summary>
    public required FileId ColliderFileId { get; init; }

    /// <summary>Whether the occupant at the destination is a placeholder (not downloaded).</summary>
    public required bool ColliderIsPlaceholder { get; init; }

    /// <summary>
    /// Whether the occupant is bound to no node.
    /// </summary>
    public bool ColliderBindsNoNode { get; init; }

    /// <summary>
    /// Whether the occupant's identity is still alive.
    /// </summary>
    public required bool ColliderIdentityAlive { get; init; }

    /// <summary>Whether the occupant has the same type as the node (both files or both folders).</summary>
    public required bool ColliderSameType { get; init; }

    /// <summary>
    /// The content hashes of the occupant, or <see langword="null"/> when not available.
    /// </summary>
    public HashProbe? ColliderContentHash { get; init; }

    /// <summary>True when the directory already in the destination path is the same folder the action itself is about
    /// (i.e., the directory in question is part of this action).</summary>
    public bool IsSelfMatch { get; init; }
}
