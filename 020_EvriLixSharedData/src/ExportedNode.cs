/*
 * Extends a node with its child nodes, forming a tree. Printing appends Children after the base
 * record's members. Equality adds a check on the Children array to the base check of Reference and
 * NodeId, and that array check uses the default comparer, which compares array references, not
 * elements.
 */
namespace EvriLix.Shared.Data;

public record ExportedNode : Node
{
    public required ExportedNode[] Children { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("ExportedNode");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc/>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // The separator is added only when the base printed something, giving output such as
        // "ExportedNode { Reference = ..., Children = ... }".
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Children = ");
        // Appending an array calls its ToString, which gives the array's type name, not its
        // elements.
        builder.Append(Children);
        return true;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
        => base.GetHashCode() * -1521134295 + EqualityComparer<ExportedNode[]>.Default.GetHashCode(Children);

    /// <inheritdoc/>
    public virtual bool Equals(ExportedNode? other) =>
        ReferenceEquals(this, other) ||
        base.Equals(other) &&
        EqualityComparer<ExportedNode[]>.Default.Equals(Children, other!.Children);
}
