/*
 * Routes node operations either to a node's own journal or to the root it is mounted from, so
 * callers can pass a Node or a FileIdentityV4 without choosing the addressing themselves. Each
 * pair of overloads tests the same condition: for a Node, whether MountedRoot is set; for a
 * FileIdentityV4, whether MountedRootJournalId differs from Guid.Empty. ToIdentity flattens a Node
 * into that identity and writes Guid.Empty and 0 when there is no mounted root, so the identity
 * overloads choose the same way as the Node overloads. The operations interfaces do the actual
 * work; these wrappers only pick the arguments.
 */
using System.Runtime.CompilerServices;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Extensions;

public static class RalveRiaExtensions
{
    /// <summary>
    /// Copies the node's own reference and, if present, its mounted root into one flat value; the
    /// Guid.Empty and 0 defaults are the marker the identity overloads below read as "not mounted".
    /// </summary>
    public static FileIdentityV4 ToIdentity(this Node node)
    {
        return new FileIdentityV4
        {
            NodeId = node.NodeId,
            JournalId = node.Reference.JournalId,
            Sequence = node.Reference.Sequence,
            MountedRootJournalId = node.MountedRoot?.JournalId ?? Guid.Empty,
            MountedRootSequence = node.MountedRoot?.Sequence ?? 0,
        };
    }

    /// <summary>
    /// Without a mounted root the listing uses the node's journal and node id. With one, the
    /// mounted root's journal id is passed as both arguments, so the listing is addressed through
    /// the root rather than the node.
    /// </summary>
    public static Task<Node[]> ListNodes(this IRalveRiaJournalNodeOperations operations, Node node)
    {
        return node.MountedRoot is null
            ? operations.ListNodesRaw(node.Reference.JournalId, node.NodeId)
            : operations.ListNodesRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId);
    }

    public static Task<Node[]> ListNodes(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity
    )
    {
        // Same choice as the Node overload, made from the flattened fields, so a Node and its
        // ToIdentity result reach the same ListNodesRaw call.
        return identity.MountedRootJournalId != Guid.Empty
            ? operations.ListNodesRaw(identity.MountedRootJournalId, identity.MountedRootJournalId)
            : operations.ListNodesRaw(identity.JournalId, identity.NodeId);
    }

    /// <summary>
    /// Picks the Raw arguments the same way as ListNodes, so a lookup and a listing of one node use
    /// the same journal and id.
    /// </summary>
    public static Task<Node> FindNode(this IRalveRiaJournalNodeOperations operations, Node node)
    {
        return node.MountedRoot is null
            ? operations.FindNodeRaw(node.Reference.JournalId, node.NodeId)
            : operations.FindNodeRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId);
    }

    public static Task<Node> FindNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity
    )
    {
        return identity.MountedRootJournalId != Guid.Empty
            ? operations.FindNodeRaw(identity.MountedRootJournalId, identity.MountedRootJournalId)
            : operations.FindNodeRaw(identity.JournalId, identity.NodeId);
    }

    /// <summary>
    /// The cancellation token is passed through unchanged to either branch; the returned
    /// RalveRiaOperation comes straight from TraceNodeRaw.
    /// </summary>
    public static RalveRiaOperation<TracedNode> TraceNode(
        this IRalveRiaJournalNodeOperations operations,
        Node node,
        CancellationToken ct
    )
    {
        return node.MountedRoot is null
            ? operations.TraceNodeRaw(node.Reference.JournalId, node.NodeId, ct)
            : operations.TraceNodeRaw(
                node.MountedRoot.JournalId,
                node.MountedRoot.JournalId,
                ct
            );
    }

    public static RalveRiaOperation<TracedNode> TraceNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity,
        CancellationToken ct
    )
    {
        return identity.MountedRootJournalId != Guid.Empty
            ? operations.TraceNodeRaw(
                identity.MountedRootJournalId,
                identity.MountedRootJournalId,
                ct
            )
            : operations.TraceNodeRaw(identity.JournalId, identity.NodeId, ct);
    }

    /// <summary>
    /// Uses the same two-way addressing as the other Raw wrappers, so ancestors of a mounted node
    /// are requested through its mounted root.
    /// </summary>
    public static Task<Node[]> GetNodeAncestors(
        this IRalveRiaJournalNodeOperations operations,
        Node node
    )
    {
        return node.MountedRoot is null
            ? operations.GetNodeAncestorsRaw(node.Reference.JournalId, node.NodeId)
            : operations.GetNodeAncestorsRaw(
                node.MountedRoot.JournalId,
                node.MountedRoot.JournalId
            );
    }

    public static Task<Node[]> GetNodeAncestors(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity
    )
    {
        return identity.MountedRootJournalId != Guid.Empty
            ? operations.GetNodeAncestorsRaw(
                identity.MountedRootJournalId,
                identity.MountedRootJournalId
            )
            : operations.GetNodeAncestorsRaw(identity.JournalId, identity.NodeId);
    }

    /// <summary>
    /// Only the arguments differ between the branches; any failure or missing node is left to
    /// FindMarkedNodeRaw.
    /// </summary>
    public static Task<Node> FindMarkedNode(
        this IRalveRiaJournalNodeOperations operations,
        Node node
    )
    {
        return node.MountedRoot is null
            ? operations.FindMarkedNodeRaw(node.Reference.JournalId, node.NodeId)
            : operations.FindMarkedNodeRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId);
    }

    public static Task<Node> FindMarkedNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity
    )
    {
        return identity.MountedRootJournalId != Guid.Empty
            ? operations.FindMarkedNodeRaw(
                identity.MountedRootJournalId,
                identity.MountedRootJournalId
            )
            : operations.FindMarkedNodeRaw(identity.JournalId, identity.NodeId);
    }

    /// <summary>
    /// Mirrors GetNodeAncestors but calls the marked variant, with the same mounted-root
    /// addressing.
    /// </summary>
    public static Task<Node[]> GetNodeMarkedAncestors(
        this IRalveRiaJournalNodeOperations operations,
        Node node
    )
    {
        return node.MountedRoot is null
            ? operations.GetNodeMarkedAncestorsRaw(node.Reference.JournalId, node.NodeId)
            : operations.GetNodeMarkedAncestorsRaw(
                node.MountedRoot.JournalId,
                node.MountedRoot.JournalId
            );
    }

    public static Task<Node[]> GetNodeMarkedAncestors(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity
    )
    {
        return identity.MountedRootJournalId != Guid.Empty
            ? operations.GetNodeMarkedAncestorsRaw(
                identity.MountedRootJournalId,
                identity.MountedRootJournalId
            )
            : operations.GetNodeMarkedAncestorsRaw(identity.JournalId, identity.NodeId);
    }

    /// <summary>
    /// Unlike the lookups, a mounted node is marked in a single MarkMountedNode call that receives
    /// both the node's reference and its mounted root, rather than being redirected to the root
    /// alone.
    /// </summary>
    public static Task MarkNode(
        this IRalveRiaJournalNodeOperations operations,
        Node node,
        LocalNodeInfo localNodeInfo,
        string? localName = null
    )
    {
        return node.MountedRoot is null
            ? operations.MarkNode(node.Reference, localNodeInfo, localName)
            : operations.MarkMountedNode(node.Reference, node.MountedRoot, localNodeInfo, localName);
    }

    public static Task MarkNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity,
        LocalNodeInfo localNodeInfo,
        string? localName = null
    )
    {
        // Both references are rebuilt from the identity's fields, the node's through
        // NodeReference.From and the root's through NodeReference.FromMountedRoot.
        return identity.MountedRootJournalId != Guid.Empty
            ? operations.MarkMountedNode(
                NodeReference.From(identity),
                NodeReference.FromMountedRoot(identity),
                localNodeInfo,
                localName
            )
            : operations.MarkNode(NodeReference.From(identity), localNodeInfo, localName);
    }

    /// <summary>
    /// Unmarking takes two sequential calls for a mounted node: first its own reference, then its
    /// mounted root. If the first call throws, the second is never made.
    /// </summary>
    public static async Task UnmarkNode(this IRalveRiaJournalNodeOperations operations, Node node)
    {
        await operations.UnmarkNode(node.Reference).ConfigureAwait(false);

        // An unmounted node needs only the first call.
        if (node.MountedRoot is not null)
        {
            await operations.UnmarkNode(node.MountedRoot).ConfigureAwait(false);
        }
    }

    public static async Task<User[]> ListUsers(
        this IRalveRiaShareOperations operations,
        Node node
    )
    {
        // Users are listed for the journal that owns the share: the mounted root's journal if
        // there is one, otherwise the node's own journal.
        return await operations
            .ListUsers(node.MountedRoot?.JournalId ?? node.Reference.JournalId)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The name is the middle argument of FindNodesByNameRaw; the parent is addressed like the
    /// other Raw wrappers, through its mounted root's journal id when it has one.
    /// </summary>
    public static Task<Node[]> FindNodesByName(
        this IRalveRiaJournalNodeOperations operations,
        Node parentNode,
        string name
    )
    {
        return parentNode.MountedRoot is null
            ? operations.FindNodesByNameRaw(parentNode.Reference.JournalId, name, parentNode.NodeId)
            : operations.FindNodesByNameRaw(
                parentNode.MountedRoot.JournalId,
                name,
                parentNode.MountedRoot.JournalId
            );
    }

    public static Task<Node[]> FindNodesByName(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 parentIdentity,
        string name
    )
    {
        return parentIdentity.MountedRootJournalId != Guid.Empty
            ? operations.FindNodesByNameRaw(
                parentIdentity.MountedRootJournalId,
                name,
                parentIdentity.MountedRootJournalId
            )
            : operations.FindNodesByNameRaw(parentIdentity.JournalId, name, parentIdentity.NodeId);
    }

    /// <summary>
    /// Unlike the Raw wrappers, the hash call takes a whole reference, so a mounted node hashes its
    /// mounted root's reference instead of its own.
    /// </summary>
    public static Task<ContentHash> GetContentHash(
        this IRalveRiaJournalNodeOperations operations,
        Node node
    )
    {
        return node.MountedRoot is null
            ? operations.GetContentHash(node.Reference)
            : operations.GetContentHash(node.MountedRoot);
    }

    public static Task<ContentHash> GetContentHash(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity
    )
    {
        // The reference is rebuilt from the identity, the mounted root's through FromMountedRoot
        // when one is recorded.
        return identity.MountedRootJournalId != Guid.Empty
            ? operations.GetContentHash(NodeReference.FromMountedRoot(identity))
            : operations.GetContentHash(NodeReference.From(identity));
    }

    public static RalveRiaOperation DownloadContent(
        this IRalveRiaJournalNodeOperations operations,
        Node node,
        Stream stream,
        CancellationToken cancellationToken = default
    )
    {
        // A mounted node downloads its mounted root's content; otherwise its own reference is
        // used. The stream and token are passed through unchanged.
        var nodeRef = node.MountedRoot ?? node.Reference;
        return operations.DownloadContent(nodeRef, stream, cancellationToken);
    }

    public static RalveRiaOperation DownloadContent(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity,
        Stream stream,
        CancellationToken cancellationToken = default
    )
    {
        // Builds the same reference the Node overload would choose, so both overloads download
        // from the same source for one node.
        var nodeRef = identity.MountedRootJournalId != Guid.Empty
            ? NodeReference.FromMountedRoot(identity)
            : NodeReference.From(identity);
        return operations.DownloadContent(nodeRef, stream, cancellationToken);
    }
}
