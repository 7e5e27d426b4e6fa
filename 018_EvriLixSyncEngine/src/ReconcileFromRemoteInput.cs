/*
 * Wraps a remote node for reconciliation, setting the directory flag when the node is assigned and
 * taking the file id from the node's local info.
 */
#region

using EvriLix.Shared.Data;

#endregion

namespace EvriLix.SyncEngine;

internal record ReconcileFromRemoteInput : ReconcileBaseInput
{
    /// <summary>
    /// This is null when the node has no local info.
    /// </summary>
    public override FileId? FileId => Node.LocalNodeInfo?.FileId;

    public required Node Node
    {
        get;
        init
        {
            field = value;
            IsDirectory = value.NodeType is NodeType.Folder;
        }
    }

    public DeleteOrigin? CarriedDeleteOrigin
    {
        get;
        init;
    }

    public override string ToString() => Node.Name;
}
