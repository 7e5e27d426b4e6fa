using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Provides methods for managing file system nodes, such as folders and files.
/// </summary>
public interface IRalveRiaJournalNodeOperations
{
    /// <summary>
    /// Adds a new local node and optionally uploads its content.
    /// When content is provided, the created node will include a (possibly deduplicated) file.
    /// When no content is provided, the result will be a standalone LocalFolder node.
    /// The upload is scheduled in a queue and will begin as soon as network requests are allowed.
    /// A local (optimistic) version of the node will be immediately returned.
    /// It will be synced with a remote node version when the upload is completed.
    /// At any time, the node with a given unique identifier may be in either Local or Remote state.
    /// In case another action is applied on the given node in the meantime, for example if it was
    /// dragged inside another node and the destination folder was invited by someone else,
    /// the names of both the nodes might be adjusted in order to resolve conflicts.
    /// The universal node metadata remains unchanged.
    /// The metadata encryption key is derived from the creator's keys and always retrievable by the owner.
    /// This key is required for decryption of the metadata only.
    /// The file content may remain limited to those having appropriate permissions granted.
    /// If the content keys are not present on the remote service during upload,
    /// they will be then immediately created, encrypted, and sent to the remote service.
    /// The content key itself is created and encrypted once per file.
    /// The structural information is encrypted only for users who already had an access to the journal
    /// and are considered valid.
    /// </summary>
    /// <param name="nodeDestination">The destination received, specifying the parent children and desired name.</param>
    /// <param name="fileContent">The file specification. Leave empty for non-file container types.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    /// <returns>A newly created <see cref="Node"/> that may be local (optimistic) or remote (synchronized).</returns>
    RalveRiaOperation<Node> AddNode(
        NodeDestination nodeDestination,
        FileContent fileContent,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the file content of an existing node.
    /// </summary>
    /// <param name="nodeReference">The reference to the existing node.</param>
    /// <param name="nodeDestination">The latest known identifier of node's parent with new name.</param>
    /// <param name="fileContent">The file specification.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    /// <returns>A newly created <see cref="Node"/> that may be local (optimistic) or remote (synchronized).</returns>
    RalveRiaOperation<Node> UpdateNode(
        NodeReference nodeReference,
        NodeDestination nodeDestination,
        FileContent fileContent,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Downloads the given node content into a stream, either from cache or from remote.
    /// </summary>
    /// <param name="nodeReference">The reference to the existing node.</param>
    /// <param name="stream">The destination where the downloaded content will be decrypted and redirected.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    /// <returns>Signals a remote error described by <see cref="RemoteException"/>.</returns>
    RalveRiaOperation DownloadContent(NodeReference nodeReference, Stream stream, CancellationToken cancellationToken = default);

    /// <summary>
    /// Downloads the given node's thumbnail, either from cache or from remote.
    /// </summary>
    /// <param name="references">References to the existing nodes.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    /// <returns>Signals a remote error described by <see cref="RemoteException"/>.</returns>
    RalveRiaOperation<IEnumerable<Task<RalveRiaThumbnail>>> DownloadThumbnails(List<NodeReference> references, CancellationToken cancellationToken = default);

    /// <summary>
    /// Same logic as for listing nodes, but does not decrypt metadata.
    /// </summary>
    /// <param name="journalId">The journal identifier.</param>
    /// <param name="parentId">The node identifier.</param>
    Task<Node[]> ListNodesRaw(Guid journalId, Guid parentId);

    /// <summary>
    /// Same logic as for finding a node, but does not decrypt metadata.
    /// </summary>
    /// <param name="journalId">The journal identifier.</param>
    /// <param name="nodeId">The node identifier.</param>
    Task<Node> FindNodeRaw(Guid journalId, Guid nodeId);

    /// <summary>
    /// Same logic as for finding a node by its plain name, but does not decrypt metadata.
    /// Uses a cache to find the node by its parent.
    /// </summary>
    /// <param name="journalId">The journal identifier.</param>
    /// <param name="nodeName">The name of the node to find.</param>
    /// <param name="parentId">The parent node identifier.</param>
    Task<Node[]> FindNodesByNameRaw(Guid journalId, string nodeName, Guid parentId);

    /// <summary>
    /// Same logic as for finding node ancestors, but does not decrypt metadata.
    /// </summary>
    /// <param name="journalId">The journal identifier.</param>
    /// <param name="nodeId">The node identifier.</param>
    Task<Node[]> GetNodeAncestorsRaw(Guid journalId, Guid nodeId);

    /// <summary>
    /// Forces the sync of all marked nodes.
    /// </summary>
    Task ForceRefreshLocalState(CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a marking to the given node. A marked node is considered as potentially
    /// changed locally. All marked nodes are considered during the synchronization
    /// and resolved against the local mark to avoid conflicts.
    /// </summary>
    /// <param name="nodeReference">The reference to the existing node.</param>
    /// <param name="localNodeInfo">The information about the local node.</param>
    /// <param name="localName">The encrypted node name to store localy. Optional.</param>
    Task MarkNode(NodeReference nodeReference, LocalNodeInfo localNodeInfo, string? localName = null);

    /// <summary>
    /// Adds a marking to the given node and stores node's local name to preserve it
    /// across synchronizations. Use this method specifically for a root node of a mount
    /// because it requires knowledge about the local state of mounted journal node.
    /// A marked node is considered as potentially changed locally. All marked nodes
    /// are considered during the synchronization and resolved against the local mark
    /// to avoid conflicts.
    /// </summary>
    /// <param name="mountReference">The reference to the mount node.</param>
    /// <param name="mountedRootReference">The reference to the root node in the mounted journal.</param>
    /// <param name="localNodeInfo">The information about the local node.</param>
    /// <param name="localName">The encrypted node name to store localy. Optional.</param>
    Task MarkMountedNode(NodeReference mountReference, NodeReference mountedRootReference, LocalNodeInfo localNodeInfo, string? localName = null);

    /// <summary>
    /// Removes the mark of an existing node entirely.
    /// </summary>
    /// <param name="nodeReference">The reference to the existing node.</param>
    Task UnmarkNode(NodeReference nodeReference);

    /// <summary>
    /// Same logic as for finding a marked node, but does not decrypt metadata.
    /// </summary>
    /// <param name="journalId">The journal identifier.</param>
    /// <param name="nodeId">The node identifier.</param>
    Task<Node> FindMarkedNodeRaw(Guid journalId, Guid nodeId);

    /// <summary>
    /// Same logic as for finding marked node ancestors, but does not decrypt metadata.
    /// </summary>
    /// <param name="journalId">The journal identifier.</param>
    /// <param name="nodeId">The node identifier.</param>
    Task<Node[]> GetNodeMarkedAncestorsRaw(Guid journalId, Guid nodeId);

    /// <summary>
    /// Gets the hash of the node's content and all children.
    /// </summary>
    Task<ContentHash> GetContentHash(NodeReference nodeReference);

    /// <summary>
    /// Resets local marks and resolves any potential duplicates (same name).
    /// </summary>
    Task ResetLocalMarks();

    /// <summary>
    /// Traces the given node in the journal.
    /// </summary>
    /// <param name="journalId">The journal identifier.</param>
    /// <param name="nodeId">The node identifier.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    RalveRiaOperation<TracedNode> TraceNodeRaw(Guid journalId, Guid nodeId, CancellationToken cancellationToken);

    /// <summary>
    /// Recovers all evicted nodes.
    /// </summary>
    RalveRiaOperation<Node> RecoverHardDeletedNodes(CancellationToken cancellationToken = default);

    /// <summary>
    /// Recovers all versions of the given node.
    /// </summary>
    RalveRiaOperation<Node> RecoverPreviousVersions(NodeReference node, CancellationToken cancellationToken = default);
}
