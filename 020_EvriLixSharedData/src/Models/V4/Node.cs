/*
 * Describes one node: its reference, id, name, size, type, thumbnail flag, modification time and
 * optional cached local info. Equality and hashing use only Reference and NodeId. So two snapshots
 * of the same node with a different name, size or time compare equal.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data.Enums.V4;
using EvriLix.Shared.Data.Models.FileSystem;

namespace EvriLix.Shared.Data.Models.V4;

public record Node
{
    public required NodeReference Reference { get; init; }
    public required Guid NodeId { get; init; }
    public required string Name { get; init; }
    public required long Size { get; init; }
    public required bool HasThumbnail { get; init; }
    public required NodeType NodeType { get; init; }
    public required DateTimeOffset ModTime { get; init; }
    public required LocalNodeInfo? LocalNodeInfo { get; init; }

    // Present only if the node is a mounted root
    public NodeReference? MountedRoot { get; init; }

    public virtual bool Equals(Node? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Reference is compared through NodeReference's own value equality on journal id and
        // sequence.
        return Reference.Equals(other.Reference) && NodeId.Equals(other.NodeId);
    }

    public override int GetHashCode()
    {
        // Hashes exactly the two members Equals compares, so nodes that compare equal also hash
        // alike.
        return HashCode.Combine(Reference, NodeId);
    }
}
