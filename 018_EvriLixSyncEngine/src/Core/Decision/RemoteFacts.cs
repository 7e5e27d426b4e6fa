using System.Collections.Concurrent;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// All cloud-side facts (diff plus chain walk) relevant to deciding an event,
/// loaded once.
/// </summary>
internal sealed record RemoteFacts
{
    /// <summary>Remote node of the file/directory.</summary>
    public required Node CurrentNode { get; init; }

    /// <summary>Remote node of the marked state.</summary>
    public required Node MarkedNode { get; init; }

    /// <summary>Root-first ancestor chain of the node; empty for the root or when unreachable.</summary>
    public required Node[] Ancestors { get; init; }

    /// <summary>Root-first ancestor chain of the marked state; empty when unreachable.</summary>
    public required Node[] MarkedAncestors { get; init; }

    /// <summary>
    /// Lazily loaded remote (cloud) content hash of the node; null when the remote file is gone.
    /// </summary>
    public required Lazy<Task<ContentHash?>> CurrentContentHash { get; init; }

    /// <summary>
    /// Lazily loaded remote (cloud) content hash of the marked state; null when it is gone.
    /// </summary>
    public required Lazy<Task<ContentHash?>> MarkedContentHash { get; init; }

    /// <summary>Parent node for the ancestor/path decisions; null when unreachable or it is the root.</summary>
    public Node? ParentNodeOverride { get; init; }

    /// <summary>
    /// Prefers the explicit override; otherwise the second-to-last ancestor, since the chain is
    /// root-first and ends at the node itself. With ancestors [root, docs, file] the parent is
    /// docs; a chain of one or zero gives null.
    /// </summary>
    public Node? ParentNode => ParentNodeOverride ?? (Ancestors is { Length: >= 2 } ? Ancestors[^2] : null);

    /// <summary>Remote parent node of the marked state; null when unreachable or it is the root.</summary>
    public Node? MarkedParentNode => MarkedAncestors is { Length: >= 2 } ? MarkedAncestors[^2] : null;
}
