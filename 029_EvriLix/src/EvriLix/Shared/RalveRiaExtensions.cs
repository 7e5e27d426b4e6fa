/*
 * Routes journal node operations either to a node's own journal or to the journal of its mounted
 * root. Each operation has a Node overload, which branches on whether MountedRoot is null, and a
 * FileIdentityV4 overload, which branches on whether MountedRootJournalId differs from Guid.Empty.
 * ToIdentity writes Guid.Empty and default into those fields when a node has no MountedRoot, so
 * both overloads take the same branch for the same node. In the mounted branch, the raw calls
 * receive the mounted root's journal id as both the journal argument and the node argument.
 * Otherwise they receive the reference's journal id and the node id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

/// <summary>
/// Each method is a thin adapter that picks arguments and returns the underlying task or operation
/// unawaited, except UnmarkNode and ListUsers, which await their calls.
/// </summary>
public static class RalveRiaExtensions
{
    // Identity

    public static FileIdentityV4 ToIdentity(this Node node) =>
        new()
        {
            NodeId = node.NodeId,
            JournalId = node.Reference.JournalId,
            Sequence = node.Reference.Sequence,
            MountedRootJournalId = node.MountedRoot?.JournalId ?? Guid.Empty,
            MountedRootSequence = node.MountedRoot?.Sequence ?? default,
        };

    // List nodes

    public static Task<Node[]> ListNodes(
        this IRalveRiaJournalNodeOperations operations,
        Node node) =>
        node.MountedRoot is not null
            ? operations.ListNodesRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId)
            : operations.ListNodesRaw(node.Reference.JournalId, node.NodeId);

    /// <summary>
    /// Identity counterpart of the Node overload above; e.g. an identity with MountedRootJournalId
    /// J lists via ListNodesRaw(J, J), while one holding Guid.Empty uses ListNodesRaw(JournalId,
    /// NodeId).
    /// </summary>
    public static Task<Node[]> ListNodes(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity) =>
        identity.MountedRootJournalId != Guid.Empty
            ? operations.ListNodesRaw(identity.MountedRootJournalId, identity.MountedRootJournalId)
            : operations.ListNodesRaw(identity.JournalId, identity.NodeId);

    // Find node

    public static Task<Node> FindNode(
        this IRalveRiaJournalNodeOperations operations,
        Node node) =>
        node.MountedRoot is not null
            ? operations.FindNodeRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId)
            : operations.FindNodeRaw(node.Reference.JournalId, node.NodeId);

    /// <summary>
    /// In the mounted branch the identity's own JournalId and NodeId are not passed at all, so the
    /// result is whatever FindNodeRaw(J, J) returns.
    /// </summary>
    public static Task<Node> FindNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity) =>
        identity.MountedRootJournalId != Guid.Empty
            ? operations.FindNodeRaw(identity.MountedRootJournalId, identity.MountedRootJournalId)
            : operations.FindNodeRaw(identity.JournalId, identity.NodeId);

    // Trace node

    public static RalveRiaOperation<TracedNode> TraceNode(
        this IRalveRiaJournalNodeOperations operations,
        Node node,
        CancellationToken ct) =>
        node.MountedRoot is not null
            ? operations.TraceNodeRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId, ct)
            : operations.TraceNodeRaw(node.Reference.JournalId, node.NodeId, ct);

    /// <summary>
    /// The cancellation token goes through unchanged to TraceNodeRaw in both branches.
    /// </summary>
    public static RalveRiaOperation<TracedNode> TraceNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity,
        CancellationToken ct) =>
        identity.MountedRootJournalId != Guid.Empty
            ? operations.TraceNodeRaw(identity.MountedRootJournalId, identity.MountedRootJournalId, ct)
            : operations.TraceNodeRaw(identity.JournalId, identity.NodeId, ct);

    // Get node ancestors

    public static Task<Node[]> GetNodeAncestors(
        this IRalveRiaJournalNodeOperations operations,
        Node node) =>
        node.MountedRoot is not null
            ? operations.GetNodeAncestorsRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId)
            : operations.GetNodeAncestorsRaw(node.Reference.JournalId, node.NodeId);

    /// <summary>
    /// Same routing as the lookups above, so a mounted identity asks for the ancestors under its
    /// mounted root's journal id rather than under its own NodeId.
    /// </summary>
    public static Task<Node[]> GetNodeAncestors(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity) =>
        identity.MountedRootJournalId != Guid.Empty
            ? operations.GetNodeAncestorsRaw(identity.MountedRootJournalId, identity.MountedRootJournalId)
            : operations.GetNodeAncestorsRaw(identity.JournalId, identity.NodeId);

    // Find marked node

    public static Task<Node> FindMarkedNode(
        this IRalveRiaJournalNodeOperations operations,
        Node node) =>
        node.MountedRoot is not null
            ? operations.FindMarkedNodeRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId)
            : operations.FindMarkedNodeRaw(node.Reference.JournalId, node.NodeId);

    /// <summary>
    /// Marked lookups follow the same test, so a mounted identity and the Node it was built from
    /// query the same journal.
    /// </summary>
    public static Task<Node> FindMarkedNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity) =>
        identity.MountedRootJournalId != Guid.Empty
            ? operations.FindMarkedNodeRaw(identity.MountedRootJournalId, identity.MountedRootJournalId)
            : operations.FindMarkedNodeRaw(identity.JournalId, identity.NodeId);

    /// <summary>
    /// Node overload of the marked-ancestors lookup; it takes the same branch as the identity
    /// overload below for a node and its ToIdentity result.
    /// </summary>
    public static Task<Node[]> GetNodeMarkedAncestors(
        this IRalveRiaJournalNodeOperations operations,
        Node node) =>
        node.MountedRoot is not null
            ? operations.GetNodeMarkedAncestorsRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId)
            : operations.GetNodeMarkedAncestorsRaw(node.Reference.JournalId, node.NodeId);

    /// <summary>
    /// A Guid.Empty MountedRootJournalId sends the call to GetNodeMarkedAncestorsRaw(JournalId,
    /// NodeId).
    /// </summary>
    public static Task<Node[]> GetNodeMarkedAncestors(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity) =>
        identity.MountedRootJournalId != Guid.Empty
            ? operations.GetNodeMarkedAncestorsRaw(identity.MountedRootJournalId, identity.MountedRootJournalId)
            : operations.GetNodeMarkedAncestorsRaw(identity.JournalId, identity.NodeId);

    // Mark node

    public static Task MarkNode(
        this IRalveRiaJournalNodeOperations operations,
        Node node,
        LocalNodeInfo localNodeInfo,
        string? localName = null) =>
        node.MountedRoot is not null
            ? operations.MarkMountedNode(
                node.Reference,
                node.MountedRoot,
                localNodeInfo,
                localName)
            : operations.MarkNode(node.Reference, localNodeInfo, localName);

    /// <summary>
    /// Unlike the raw lookups, marking a mounted identity passes two references to MarkMountedNode:
    /// NodeReference.From(identity) for the node and NodeReference.FromMountedRoot(identity) for
    /// its root; localName defaults to null in both branches.
    /// </summary>
    public static Task MarkNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity,
        LocalNodeInfo localNodeInfo,
        string? localName = null) =>
        identity.MountedRootJournalId != Guid.Empty
            ? operations.MarkMountedNode(
                NodeReference.From(identity),
                NodeReference.FromMountedRoot(identity),
                localNodeInfo,
                localName)
            : operations.MarkNode(NodeReference.From(identity), localNodeInfo, localName);

    // Unmark node

    public static async Task UnmarkNode(
        this IRalveRiaJournalNodeOperations operations,
        Node node)
    {
        // The node's own reference is unmarked and awaited first, so the mounted root is unmarked
        // only after that call succeeds; if it throws, the root call never runs.
        await operations.UnmarkNode(node.Reference).ConfigureAwait(false);
        // A node without a mounted root needs only the one call.
        if (node.MountedRoot is not null)
        {
            await operations.UnmarkNode(node.MountedRoot).ConfigureAwait(false);
        }
    }

    // Share operations

    public static async Task<JournalUser[]> ListUsers(
        this IRalveRiaShareOperations operations,
        Node node) =>
        await operations.ListUsers(node.MountedRoot?.JournalId ?? node.Reference.JournalId)
            .ConfigureAwait(false);

    // Find nodes by name

    public static Task<Node[]> FindNodesByName(
        this IRalveRiaJournalNodeOperations operations,
        Node parentNode,
        string name) =>
        parentNode.MountedRoot is not null
            ? operations.FindNodesByNameRaw(
                parentNode.MountedRoot.JournalId,
                name,
                parentNode.MountedRoot.JournalId)
            : operations.FindNodesByNameRaw(
                parentNode.Reference.JournalId,
                name,
                parentNode.NodeId);

    /// <summary>
    /// The name passes unchanged as the middle argument; a mounted parent supplies its mounted root
    /// journal id in both the journal and parent positions, an unmounted one its JournalId and
    /// NodeId.
    /// </summary>
    public static Task<Node[]> FindNodesByName(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 parentIdentity,
        string name) =>
        parentIdentity.MountedRootJournalId != Guid.Empty
            ? operations.FindNodesByNameRaw(
                parentIdentity.MountedRootJournalId,
                name,
                parentIdentity.MountedRootJournalId)
            : operations.FindNodesByNameRaw(
                parentIdentity.JournalId,
                name,
                parentIdentity.NodeId);

    // Get content hash

    public static Task<ContentHash> GetContentHash(
        this IRalveRiaJournalNodeOperations operations,
        Node node) =>
        node.MountedRoot is not null
            ? operations.GetContentHash(node.MountedRoot)
            : operations.GetContentHash(node.Reference);

    /// <summary>
    /// For a mounted identity the hash is read through the mounted root reference, and the node's
    /// own reference is not consulted.
    /// </summary>
    public static Task<ContentHash> GetContentHash(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity) =>
        identity.MountedRootJournalId != Guid.Empty
            ? operations.GetContentHash(NodeReference.FromMountedRoot(identity))
            : operations.GetContentHash(NodeReference.From(identity));

    // Download content

    public static RalveRiaOperation DownloadContent(
        this IRalveRiaJournalNodeOperations operations,
        Node node,
        System.IO.Stream stream,
        CancellationToken cancellationToken = default)
    {
        // The mounted root reference replaces the node's own reference whenever it exists.
        var effectiveRef = node.MountedRoot ?? node.Reference;
        return operations.DownloadContent(effectiveRef, stream, cancellationToken);
    }

    public static RalveRiaOperation DownloadContent(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity,
        System.IO.Stream stream,
        CancellationToken cancellationToken = default)
    {
        // Same Guid.Empty test as the other identity overloads, so Node and identity downloads of
        // one node read from the same kind of reference.
        var effectiveRef = identity.MountedRootJournalId != Guid.Empty
            ? NodeReference.FromMountedRoot(identity)
            : NodeReference.From(identity);
        return operations.DownloadContent(effectiveRef, stream, cancellationToken);
    }
}
