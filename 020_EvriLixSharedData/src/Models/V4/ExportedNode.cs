/*
 * Extends Node into a tree in which each exported node holds its exported child nodes.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data.Models.V4;

public record ExportedNode : Node
{
    /// <summary>
    /// A with-copy shares the same Children array instead of copying the subtree.
    /// </summary>
    [SetsRequiredMembers]
    protected ExportedNode(ExportedNode original)
        : base(original)
    {
        Children = original.Children;
    }

    public ExportedNode() { }

    public required ExportedNode[] Children { get; init; }
}
