/*
 * Derives the RemoteChangeType flags that describe how a remote node differs from its marked
 * counterpart and from the local placeholder identity. ComputeRemoteChangeTypeAsync handles the
 * missing-node cases itself. Otherwise it ORs together the flags from NonContentFlags and
 * MountJournalFlags. It pays for the two lazy content-hash probes, through
 * ContentComparedFlagsAsync, only when the sequence differs on a file whose current node has no
 * LocalNodeInfo. The snapshot builders also call SequenceDiffers to decide whether to fetch marked
 * ancestors.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.SyncEngine.Core.Decision;

namespace EvriLix.SyncEngine.Core.Snapshot;

internal sealed partial class SnapshotBuilder
{
    private static async ValueTask<RemoteChangeType> ComputeRemoteChangeTypeAsync(
        Node? current,
        Node? marked,
        Node? parentNode,
        Node? markedParentNode,
        FileIdentityV4? localIdentity,
        Lazy<Task<ContentHash?>> currentHashProbe,
        Lazy<Task<ContentHash?>> markedHashProbe)
    {
        // No current node: a marked node means Deleted, a local identity alone yields MarkRemoved,
        // and with neither there is nothing to report.
        if (current is null)
        {
            return marked is not null
                ? RemoteChangeType.Deleted
                : localIdentity is not null
                    ? RemoteChangeType.MarkRemoved
                    : RemoteChangeType.None;
        }

        // Journal flags are computed against the local identity before the marked check, so a New
        // result can already carry JournalChanged.
        var jidFlags = MountJournalFlags(localIdentity, current);

        if (marked is null)
        {
            return RemoteChangeType.New | jidFlags;
        }

        var nonContent = NonContentFlags(current, marked, parentNode, markedParentNode) | jidFlags;

        // Content hashes are fetched only for files whose sequence moved and whose current node
        // carries no LocalNodeInfo; otherwise neither probe is started.
        if (SequenceDiffers(current, marked) && current.NodeType == NodeType.File && current.LocalNodeInfo is null)
        {
            return await ContentComparedFlagsAsync(nonContent, currentHashProbe, markedHashProbe).ConfigureAwait(false);
        }

        return nonContent;
    }

    private static RemoteChangeType NonContentFlags(
        Node current,
        Node marked,
        Node? parentNode,
        Node? markedParentNode)
    {
        var result = RemoteChangeType.None;

        if (SequenceDiffers(current, marked))
        {
            result |= RemoteChangeType.SequenceChanged;
        }

        // The comparison ignores case, so a rename from "a.txt" to "A.txt" sets no PathChanged.
        if (!string.Equals(current.Name, marked.Name, StringComparison.OrdinalIgnoreCase))
        {
            result |= RemoteChangeType.PathChanged;
        }

        // A move is seen only when the marked parent is known; with markedParentNode null this
        // check is skipped even if parentNode is set.
        if (markedParentNode is not null && parentNode?.NodeId != markedParentNode.NodeId)
        {
            result |= RemoteChangeType.PathChanged;
        }

        if (current.Reference.JournalId != marked.Reference.JournalId)
        {
            result |= RemoteChangeType.JournalChanged;
        }

        return result;
    }

    private static async ValueTask<RemoteChangeType> ContentComparedFlagsAsync(
        RemoteChangeType nonContentFlags,
        Lazy<Task<ContentHash?>> currentHashProbe,
        Lazy<Task<ContentHash?>> markedHashProbe)
    {
        // Lazy.Value starts each fetch on first access, so the marked hash is requested only after
        // the current one completes. If either hash is null, ContentChanged is not set.
        var currentHash = await currentHashProbe.Value.ConfigureAwait(false);
        var markedHash = await markedHashProbe.Value.ConfigureAwait(false);

        return currentHash is not null && markedHash is not null && !currentHash.Equals(markedHash)
            ? nonContentFlags | RemoteChangeType.ContentChanged
            : nonContentFlags;
    }

    private static bool SequenceDiffers(Node current, Node marked)
    {
        var currentSeq = current.MountedRoot?.Sequence ?? current.Reference.Sequence;
        var markedSeq = marked.MountedRoot?.Sequence ?? marked.Reference.Sequence;

        // Compares the effective sequence (the mounted root's when present) and also each node's
        // own reference sequence. Example: both mounted roots at 5 but references at 3 and 4 still
        // count as different.
        return currentSeq != markedSeq || current.Reference.Sequence != marked.Reference.Sequence;
    }

    private static RemoteChangeType MountJournalFlags(FileIdentityV4? localIdentity, Node currentNode)
    {
        if (localIdentity is not { } id)
        {
            return RemoteChangeType.None;
        }

        if (currentNode.Reference.JournalId != id.JournalId)
        {
            return RemoteChangeType.JournalChanged;
        }

        // Same journal but a different node id counts as JournalChanged only for a node with a
        // mounted root.
        if (currentNode.NodeId != id.NodeId && currentNode.MountedRoot is not null)
        {
            return RemoteChangeType.JournalChanged;
        }

        return RemoteChangeType.None;
    }
}
