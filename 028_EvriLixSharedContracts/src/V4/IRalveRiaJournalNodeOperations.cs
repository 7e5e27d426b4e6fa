using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaJournalNodeOperations
{
    /// <summary>
    /// Returns an operation handle that produces the created node.
    /// </summary>
    RalveRiaOperation<Node> AddNode(
        NodeDestination nodeDestination,
        FileContent fileContent,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Updates both the destination and the content of an existing node in one call.
    /// </summary>
    RalveRiaOperation<Node> UpdateNode(
        NodeReference nodeReference,
        NodeDestination nodeDestination,
        FileContent fileContent,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Writes the node content into the caller's stream; the caller owns and disposes it.
    /// </summary>
    RalveRiaOperation DownloadContent(
        NodeReference nodeReference,
        Stream stream,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Returns one task per reference, so each thumbnail can finish or fail on its own.
    /// </summary>
    RalveRiaOperation<IEnumerable<Task<RalveRiaThumbnail>>> DownloadThumbnails(
        List<NodeReference> references,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Methods ending in Raw return nodes as stored, with no extra mapping applied.
    /// </summary>
    Task<Node[]> ListNodesRaw(Guid journalId, Guid parentId);

    Task<Node> FindNodeRaw(Guid journalId, Guid nodeId);

    /// <summary>
    /// Several nodes can share a name under one parent, hence the array.
    /// </summary>
    Task<Node[]> FindNodesByNameRaw(Guid journalId, string nodeName, Guid parentId);

    Task<Node[]> GetNodeAncestorsRaw(Guid journalId, Guid nodeId);

    /**
     * Warning: will flush the cache and consume API rate limit.
     */
    Task ForceRefreshLocalState(CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks node with data that will be stored only locally.
    /// When the node is re-added to the journal on application restart LocalNodeInfo will be automatically added.
    /// </summary>
    /// <param name="nodeReference">Reference to remote node that was either added or updated.</param>
    /// <param name="localNodeInfo">Data required to determine what exactly has changed.</param>
    Task MarkNode(NodeReference nodeReference, LocalNodeInfo localNodeInfo, string? localName = null);

    /// <summary>
    /// Marks mounted node.
    /// </summary>
    /// <param name="mountReference">Reference to mount point where the node was mounted.</param>
    /// <param name="mountedRootReference">Reference to mount root in remote journal.</param>
    /// <param name="localNodeInfo">Data required to determine what exactly has changed.</param>
    /// <param name="localName">Name of the node that has been added/updated in providers cache.</param>
    Task MarkMountedNode(NodeReference mountReference, NodeReference mountedRootReference, LocalNodeInfo localNodeInfo, string? localName = null);

    /// <summary>
    /// Unmarks node discarding local info.
    /// </summary>
    /// <param name="nodeReference">Reference to remote node.</param>
    Task UnmarkNode(NodeReference nodeReference);

    /// <summary>
    /// Like FindNodeRaw but for nodes that carry local marks.
    /// </summary>
    Task<Node> FindMarkedNodeRaw(Guid journalId, Guid nodeId);

    Task<Node[]> GetNodeMarkedAncestorsRaw(Guid journalId, Guid nodeId);

    /// <summary>
    /// Returns the content hash of the referenced node.
    /// </summary>
    Task<ContentHash> GetContentHash(NodeReference nodeReference);

    /**
     * Clears all of the local marks of the representations, this should ONLY BE USED from the FileReconciler.
     */
    Task ResetLocalMarks();

    /// <summary>
    /// Traces a node by journal and node id; requires a cancellation token.
    /// </summary>
    RalveRiaOperation<TracedNode> TraceNodeRaw(
        Guid journalId,
        Guid nodeId,
        CancellationToken cancellationToken
    );

    /// <summary>
    /// Operation that produces a recovered node.
    /// </summary>
    RalveRiaOperation<Node> RecoverHardDeletedNodes(CancellationToken cancellationToken = default);
}
