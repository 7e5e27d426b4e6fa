using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

// The local and remote identities an operation input can carry.
internal readonly record struct ItemIdentity
{
    public FileId? FileId { get; init; }

    public RemoteNodeKey? NodeKey { get; init; }

    // Carried along so that a decision about the item can read the node without fetching it again.
    public Node? Node { get; init; }

    /// <summary>
    /// A reconcile input takes its local id from the node's local info, which may be missing and
    /// leave FileId null.
    /// </summary>
    public static ItemIdentity? From(OperationInput input) =>
        input switch
        {
            ReconcileFromRemoteInput reconcile => new ItemIdentity
            {
                FileId = reconcile.Node.LocalNodeInfo?.FileId,
                NodeKey = new RemoteNodeKey(
                    reconcile.Node.Reference.JournalId,
                    reconcile.Node.NodeId),
                Node = reconcile.Node
            },
            EvaluateDeleteRootInput delete => new ItemIdentity
            {
                FileId = delete.FileId,
                NodeKey = new RemoteNodeKey(delete.Node.Reference.JournalId, delete.Node.NodeId),
                Node = delete.Node
            },
            _ when input?.FileId is { } fileId => new ItemIdentity { FileId = fileId },
            _ => null
        };

    public static ItemIdentity FromFileId(FileId fileId) => new() { FileId = fileId };

    public static ItemIdentity FromNodeKey(RemoteNodeKey nodeKey) => new() { NodeKey = nodeKey };

    // An item seen now, against what was known of it: for each part the fresh reading wins when there is one,
    // and otherwise the known one is kept.
    public static ItemIdentity Merge(ItemIdentity fresh, ItemIdentity known) =>
        new()
        {
            FileId = fresh.FileId ?? known.FileId,
            NodeKey = fresh.NodeKey ?? known.NodeKey,
            Node = fresh.Node ?? known.Node
        };

    // Describes the item by its local id, or else by its remote node.
    public override string ToString() =>
        (FileId?.ToString())
        ?? (NodeKey is { } key ? $"node {key.NodeId} in journal {key.JournalId}" : "<empty>");
}
