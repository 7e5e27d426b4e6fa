/*
 * Models a node whose identity is the pair of Reference and NodeId. Equality and the hash code
 * look only at those two, while the printer lists every member. Two nodes that differ in name,
 * size, type, time or local info therefore compare equal when both keys match. Derived records
 * such as ExportedNode build their equality on top of this check.
 */
namespace EvriLix.Shared.Data;

public record Node : IEquatable<Node>
{
    public required NodeReference Reference { get; init; }

    public required Guid NodeId { get; init; }

    public required string Name { get; init; }

    public required long Size { get; init; }

    public required bool HasThumbnail { get; init; }

    public required NodeType NodeType { get; init; }

    public required DateTimeOffset ModTime { get; init; }

    /// <summary>
    /// Required but nullable: it must be set at construction, and null is an allowed value.
    /// </summary>
    public required LocalNodeInfo? LocalNodeInfo { get; init; }

    /// <summary>
    /// Optional, and null unless set. The printer shows null as empty text, because appending a
    /// null object adds nothing.
    /// </summary>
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

        // Reference is checked first and NodeId second, and both must match.
        if (Reference.Equals(other.Reference))
        {
            return NodeId.Equals(other.NodeId);
        }

        return false;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
        => HashCode.Combine(Reference, NodeId);

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("Node");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc/>
    protected virtual bool PrintMembers(System.Text.StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Reference = ");
        builder.Append(Reference);
        builder.Append(", NodeId = ");
        builder.Append(NodeId.ToString());
        builder.Append(", Name = ");
        builder.Append(Name);
        builder.Append(", Size = ");
        builder.Append(Size.ToString());
        builder.Append(", HasThumbnail = ");
        builder.Append(HasThumbnail.ToString());
        builder.Append(", NodeType = ");
        builder.Append(NodeType.ToString());
        builder.Append(", ModTime = ");
        builder.Append(ModTime.ToString());
        builder.Append(", LocalNodeInfo = ");
        // For a null LocalNodeInfo, calling ToString on the empty nullable gives an empty string.
        // Otherwise the text is the struct's own "FileId: ..." form.
        builder.Append(LocalNodeInfo.ToString());
        builder.Append(", MountedRoot = ");
        builder.Append(MountedRoot);
        return true;
    }
}
