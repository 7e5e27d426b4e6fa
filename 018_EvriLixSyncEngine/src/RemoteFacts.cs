using EvriLix.Shared.Data;
namespace EvriLix.SyncEngine;

/// <summary>
/// Captures the remote facts for a file considered in the synchronization.
/// </summary>
internal sealed record RemoteFacts
{
    /// <summary>The current node for the file.</summary>
    public required Node CurrentNode { get; init; }

    /// <summary>The node referenced by the marked metadata.</summary>
    public required Node MarkedNode { get; init; }

    /// <summary>The parent node for the file.</summary>
    public required Node? ParentNode { get; init; }

    /// <summary>The marked-metadata parent node for the file.</summary>
    public required Node? MarkedParentNode { get; init; }

    /// <summary>
    /// Resolution of the <see cref="CurrentNode"/> ancestor chain.
    /// </summary>
    public AncestorResolution AncestorResolution { get; init; }

    /// <summary>
    /// Lazily computed content hash of the current node.
    /// </summary>
    public required Lazy<Task<ContentHash>> CurrentContentHash { get; init; }

    /// <summary>
    /// Lazily computed content hash of the file version referenced by the marked metadata.
    /// </summary>
    public required Lazy<Task<ContentHash>> MarkedContentHash { get; init; }
}
