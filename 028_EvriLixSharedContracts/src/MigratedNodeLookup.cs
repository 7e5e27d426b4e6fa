using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Result of <c>VirtualDriveProvider.TryGetMigratedNode</c> — exactly one of
/// <see cref="Node"/> or <see cref="Miss"/> is non-null.
/// Use <see cref="Found"/> / <see cref="Missed"/> to construct, and the tuple-
/// deconstruction syntax (<c>result is (<c>{ Node: var n }</c>)</c>, etc.) to read.
/// </summary>
public readonly record struct MigratedNodeLookup(
    Node? Node,
    MigratedNodeMiss? Miss
)
{
    /// <summary>
    /// Pairs the node with a null miss, keeping the rule that exactly one side is set.
    /// </summary>
    public static MigratedNodeLookup Found(Node node) => new(node, null);
    /// <summary>
    /// Pairs the miss reason with a null node; callers test Node or Miss, never both.
    /// </summary>
    public static MigratedNodeLookup Missed(MigratedNodeMiss reason) => new(null, reason);
}
