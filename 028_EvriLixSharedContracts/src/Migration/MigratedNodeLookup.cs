using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.Migration;

/// <summary>
/// Result of a migration-aware Node lookup. Either contains a v4 Node or records why the lookup
/// did not find one.
/// </summary>
/// <param name="Node">The resolved Node when the lookup succeeds; null otherwise.</param>
/// <param name="Miss">The reason for failure when the lookup did not return a Node.</param>
public readonly record struct MigratedNodeLookup(Node? Node, MigratedNodeMiss? Miss)
{
    /// <summary>Constructs a successful result.</summary>
    public static MigratedNodeLookup Found(Node node) => new(node, null);

    /// <summary>Constructs a missing result with the given reason.</summary>
    public static MigratedNodeLookup Missed(MigratedNodeMiss reason) => new(null, reason);
}
