#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.Services;
using EvriLix.SyncEngine.Operations;
using EvriLix.SyncEngine.Operations.Local;
using EvriLix.SyncEngine.Operations.Remote;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// The reconcile decision: from how an item changed locally and remotely since they last agreed,
/// decides the inline actions and the operations to dispatch. Gates first (stale mark, exclusion,
/// the in-sync fast path), then the local × remote matrix.
/// </summary>
internal static class DecisionFunction
{
    public static async Task<DecisionResult> Decide(ReconciliationSnapshot snapshot)
    {
        var local = snapshot.Local;
        var node = snapshot.Remote?.CurrentNode;

        // The mark points to another file id: a live marked file makes this one a stale duplicate,
        // otherwise the operation itself is stale.
        if (local is not null && snapshot.FileIdMismatch)
        {
            return snapshot.HasDifferentLiveMarkedFile.Value
                ? HandleStaleDuplicate(local, snapshot.LocalChangeType)
                : DecisionResult.NoOp("mark points to a different FileId, stale operation");
        }

        if (local is not null && snapshot.IsExcluded)
        {
            return local.IsPinStateExcluded
                ? DecisionResult.NoOp("file is excluded from sync")
                : DecisionResult.NoOp("file is excluded from sync — set excluded pin state", new SetExcludedPinStateAction(local.FileId));
        }

        if (local is { InSync: true } && snapshot.LocalChangeType == LocalChangeType.None &&
            snapshot.RemoteChangeType == RemoteChangeType.None && node is not null &&
            string.Equals(local.Path, TargetPath(snapshot, local, node), StringComparison.OrdinalIgnoreCase))
        {
            return local.IsDirectory
                ? DecisionResult.Success("fast path, directory — scan it", [], ScanDirectory(node, local.FileId))
                : DecisionResult.NoOp("fast path, file is InSync with no remote changes");
        }

        var category = Categorize(snapshot.RemoteChangeType, node);
        return (snapshot.LocalChangeType, category) switch
        {
            (LocalChangeType.None, RemoteCategory.Unchanged or RemoteCategory.Changed) => await HandleRemoteUpdate(snapshot, local!, node!).ConfigureAwait(false),
            (LocalChangeType.None or LocalChangeType.Deleted, RemoteCategory.New) => await HandleNewRemoteNode(snapshot, node!).ConfigureAwait(false),
            (LocalChangeType.None or LocalChangeType.NotInSync, RemoteCategory.Deleted) => HandleRemoteDeleted(snapshot, local!),
            (LocalChangeType.NotInSync, RemoteCategory.Unchanged or RemoteCategory.New) => await HandleUploadExisting(snapshot, local!, node!).ConfigureAwait(false),
            (LocalChangeType.NotInSync, RemoteCategory.Changed) => await HandleConflict(snapshot, local!, node!).ConfigureAwait(false),
            (LocalChangeType.NotInSync, _) => HandleUploadNew(snapshot, local!),
            (LocalChangeType.Deleted, RemoteCategory.Changed) => CreatePlaceholder(snapshot, node!, "local deleted, remote changed — restore placeholder"),
            (LocalChangeType.Deleted, RemoteCategory.Deleted) => DecisionResult.NoOp("both sides deleted"),
            (LocalChangeType.Deleted, _) => HandleLocalDeleted(snapshot, node),
            _ => DecisionResult.Abort($"unhandled matrix cell: {snapshot.LocalChangeType} x {category}"),
        };
    }

    /// <summary>
    /// Deleted outranks New, New outranks the content, path and journal flags; no node at all is
    /// treated as Deleted only when the diff says so.
    /// </summary>
    private static RemoteCategory? Categorize(RemoteChangeType flags, Node? node)
    {
        if (flags.HasFlag(RemoteChangeType.Deleted))
        {
            return RemoteCategory.Deleted;
        }
        if (node is null)
        {
            return null;
        }
        if (flags.HasFlag(RemoteChangeType.New))
        {
            return RemoteCategory.New;
        }
        return flags.HasFlag(RemoteChangeType.ContentChanged) || flags.HasFlag(RemoteChangeType.PathChanged) ||
               flags.HasFlag(RemoteChangeType.JournalChanged)
            ? RemoteCategory.Changed
            : RemoteCategory.Unchanged;
    }

    private static DecisionResult HandleStaleDuplicate(LocalFile local, LocalChangeType localChange)
    {
        if (local.IsDirectory || localChange == LocalChangeType.NotInSync && local.HasContentToPreserve)
        {
            return DecisionResult.Success("stale duplicate with something to preserve — strip identity, reconcile again",
                [new StripIdentityAction(local.FileId)], ReconcileItem(local.FileId));
        }
        return DecisionResult.Success("stale duplicate, nothing to preserve — delete", [new DeleteLocalAction(local.FileId)]);
    }

    /// <summary>
    /// Local work survives a remote delete: the identity is stripped so the follow-up reconcile
    /// uploads it as new.
    /// </summary>
    private static DecisionResult HandleRemoteDeleted(ReconciliationSnapshot snapshot, LocalFile local)
    {
        if (snapshot.LocalChangeType == LocalChangeType.NotInSync && local.HasContentToPreserve)
        {
            return DecisionResult.Success("remote deleted + local NotInSync — strip identity and re-upload as new",
                [new StripIdentityAction(local.FileId)], ReconcileItem(local.FileId));
        }
        return DecisionResult.Success("remote deleted + nothing local to preserve — delete local", [new DeleteLocalAction(local.FileId)]);
    }

    private static DecisionResult HandleLocalDeleted(ReconciliationSnapshot snapshot, Node? node)
    {
        if (node is null)
        {
            return DecisionResult.NoOp("local deleted, no remote node — nothing to do");
        }
        if (NamePatterns.IsExcludedName(node.Name))
        {
            return DecisionResult.NoOp("excluded file deleted locally — don't push delete to remote");
        }
        if (snapshot.Collision is { ColliderIsPlaceholder: true, ColliderIdentityAlive: true })
        {
            return DecisionResult.NoOp("stale mark — different placeholder occupies expected path");
        }
        // Read-only journals cannot delete remotely: the file comes back as a placeholder.
        if (snapshot.IsReadOnly)
        {
            return CreatePlaceholder(snapshot, node, "local deleted in a read-only journal — restore placeholder");
        }
        return DecisionResult.Success("local deleted, remote unchanged — delete remote node", [], new DeleteNodeInput
        {
            NodeReferenceToDelete = node.Reference,
            NodeId = node.NodeId,
            Path = snapshot.ResolvedRemotePath ?? node.Name,
            FileId = snapshot.Remote?.MarkedNode?.LocalNodeInfo?.FileId ?? snapshot.Trigger?.FileId,
        });
    }

    private static async Task<DecisionResult> HandleNewRemoteNode(ReconciliationSnapshot snapshot, Node node)
    {
        if (snapshot.Collision is not { IsSelfMatch: false } collision)
        {
            return CreatePlaceholder(snapshot, node, "new remote node — create placeholder");
        }
        // A live tracked collider stays; the new node takes a conflict name beside it.
        if (collision.ColliderIsPlaceholder && collision.ColliderIdentityAlive)
        {
            return CreatePlaceholder(snapshot, node, "collider with live identity — create placeholder with conflict name", ConflictName(node.Name));
        }
        // An untracked collider (or a dead identity) is moved aside unless it already holds the
        // same content.
        if (collision.ColliderSameType && collision.ColliderContentHash is { } probe && snapshot.Remote is { } remote &&
            HashMatches(probe, await remote.CurrentContentHash.Value.ConfigureAwait(false)))
        {
            return DecisionResult.Success("collider holds the same content — adopt it",
                [new ConvertToPlaceholderAction(collision.ColliderFileId, node), new MarkNodeAction(node, collision.ColliderFileId, node.Name)]);
        }
        var parent = snapshot.ResolvedParentPath;
        if (parent is null)
        {
            return DecisionResult.Abort("untracked collider — no resolvable parent directory");
        }
        return DecisionResult.Success("untracked collider — conflict copy, remote wins the name",
            [new RenameToConflictAction(collision.ColliderFileId, LocalPath.Parse(Path.Combine(parent, node.Name))), new CreatePlaceholderAction(node, parent, node.NodeType == NodeType.Directory)]);
    }

    private static DecisionResult CreatePlaceholder(ReconciliationSnapshot snapshot, Node node, string reason, string? localFileName = null)
    {
        if (snapshot.ResolvedParentPath is not { } parentPath)
        {
            return DecisionResult.Abort("create placeholder — no resolvable parent directory");
        }
        return DecisionResult.Success(reason,
            [new CreatePlaceholderAction(node, parentPath, node.NodeType == NodeType.Directory, localFileName)]);
    }

    private static async Task<DecisionResult> HandleRemoteUpdate(ReconciliationSnapshot snapshot, LocalFile local, Node node)
    {
        var remoteChange = snapshot.RemoteChangeType;
        var contentChanged = remoteChange.HasFlag(RemoteChangeType.ContentChanged) && !local.IsDirectory;
        var pinned = contentChanged && local.Entry.Attributes.IsPinned();
        var actions = new List<InlineAction>();
        var onDiskName = local.Entry.Name;

        if (remoteChange.HasFlag(RemoteChangeType.PathChanged))
        {
            // A remote path change wins over any local name divergence.
            var target = TargetPath(snapshot, local, node);
            actions.Add(new RenameLocalAction(local.FileId, target));
            onDiskName = Path.GetFileName(target);
        }
        else if (!string.Equals(onDiskName, node.Name, StringComparison.OrdinalIgnoreCase))
        {
            // The local name moved on while in sync: push it, unless a live sibling holds it.
            if (!local.IsDirectory && snapshot.DestinationCollision is { } probe && await probe.Value.ConfigureAwait(false) is not null)
            {
                return DecisionResult.Success("local rename, destination occupied — rename to conflict copy",
                    [new RenameToConflictAction(local.FileId, LocalPath.Parse(local.Path))], ReconcileItem(local.FileId));
            }
            return Destination(snapshot, local) is { } destination
                ? DecisionResult.Success("tracked + InSync + name diverged — dispatch UpdateNode", [], UpdateNode(local, node, destination, isMove: false, isRename: true))
                : DecisionResult.Abort("parent unresolved for UpdateNode (path push)");
        }

        if (pinned)
        {
            // Pinned content is unpinned, replaced and pinned again, which hydrates it anew.
            actions.Add(new SetPinStateAction(local.FileId, FilePinState.Unpinned));
            actions.Add(new UpdatePlaceholderAction(local.FileId, node, Usn.Zero, Dehydrate: true));
            actions.Add(new SetPinStateAction(local.FileId, FilePinState.Pinned));
        }
        else
        {
            actions.Add(new UpdatePlaceholderAction(local.FileId, node, actions.Count > 0 ? Usn.Zero : local.Usn, Dehydrate: contentChanged));
        }
        actions.Add(new MarkNodeAction(node, local.FileId, onDiskName));

        return local.IsDirectory && remoteChange.HasFlag(RemoteChangeType.JournalChanged)
            ? DecisionResult.Success("JournalChanged — UpdatePlaceholder + mark, rescan directory", actions, ScanDirectory(node, local.FileId))
            : DecisionResult.Success($"remote {remoteChange} — UpdatePlaceholder + mark", actions);
    }

    /// <summary>
    /// A locally changed entry whose remote node is unchanged or new: upload it, or adopt the
    /// remote match when it is untracked.
    /// </summary>
    private static async Task<DecisionResult> HandleUploadExisting(ReconciliationSnapshot snapshot, LocalFile local, Node node)
    {
        if (local.IsPinStateExcluded)
        {
            return DecisionResult.NoOp("cannot upload — already excluded");
        }
        if (snapshot.IsReadOnly)
        {
            // A read-only item whose bytes still match the remote gets its in-sync flag back.
            return snapshot.IsTracked && await ContentMatchesRemote(snapshot, local).ConfigureAwait(false)
                ? DecisionResult.Success("read-only + content matches remote — restore in-sync flag", [new UpdatePlaceholderAction(local.FileId, node, local.Usn)])
                : DecisionResult.NoOp("read-only permissions — cannot upload");
        }
        if (!snapshot.IsTracked)
        {
            return await HandleUntrackedWithRemoteMatch(snapshot, local, node).ConfigureAwait(false);
        }
        if (Destination(snapshot, local) is not { } destination)
        {
            return DecisionResult.Abort("tracked + parent unresolved for UpdateNode");
        }
        var isMove = snapshot.Remote?.MarkedParentNode is { } markedParent && snapshot.Remote.ParentNode?.NodeId != markedParent.NodeId;
        var isRename = !string.Equals(local.Entry.Name, node.Name, StringComparison.Ordinal);
        if ((isMove || isRename) && !local.IsDirectory && snapshot.DestinationCollision is { } probe &&
            await probe.Value.ConfigureAwait(false) is { } occupant)
        {
            return occupant.MarkedFileMissing
                ? DecisionResult.Success("destination held by an orphan whose local file is gone — delete it", [],
                    new DeleteNodeInput { NodeReferenceToDelete = occupant.Node.Reference, NodeId = occupant.Node.NodeId, Path = local.Path })
                : DecisionResult.Success("tracked + NotInSync, destination occupied — rename to conflict copy",
                    [new RenameToConflictAction(local.FileId, LocalPath.Parse(local.Path))], ReconcileItem(local.FileId));
        }
        return DecisionResult.Success("tracked + NotInSync — dispatch UpdateNode", [], UpdateNode(local, node, destination, isMove, isRename));
    }

    private static async Task<DecisionResult> HandleUntrackedWithRemoteMatch(ReconciliationSnapshot snapshot, LocalFile local, Node node)
    {
        var name = local.Entry.Name;
        if (node.NodeType == NodeType.Directory != local.IsDirectory)
        {
            return snapshot.IsReplacementFile
                ? DecisionResult.Success("replacement + type mismatch — delete stale remote, then re-process local as new", [],
                    new DeleteNodeInput { NodeReferenceToDelete = node.Reference, NodeId = node.NodeId, Path = local.Path, FileId = local.FileId }, ReconcileItem(local.FileId))
                : ConflictCopy(local, node, "untracked + name match, type mismatch — rename local, create placeholder");
        }
        if (snapshot.Collision is { ColliderIsPlaceholder: true, ColliderIdentityAlive: true } shadow && shadow.ColliderFileId != local.FileId)
        {
            return DecisionResult.NoOp("untracked + name match — node already marked to a live placeholder");
        }
        if (local.IsDirectory)
        {
            return DecisionResult.Success("untracked + name match, directory — adopt and scan",
                [new ConvertToPlaceholderAction(local.FileId, node), new MarkNodeAction(node, local.FileId, name)], ScanDirectory(node, local.FileId));
        }
        if (local.FileId == node.LocalNodeInfo?.FileId)
        {
            return DecisionResult.Success("untracked + file id match — convert (already marked)", [new ConvertToPlaceholderAction(local.FileId, node)]);
        }
        var same = await ContentMatchesRemote(snapshot, local).ConfigureAwait(false);
        if (snapshot.IsReplacementFile)
        {
            // Changed bytes stay not-in-sync so that the follow-up reconcile uploads them.
            return same
                ? DecisionResult.Success("replacement + hashes match — adopt node, no upload",
                    [new ConvertToPlaceholderAction(local.FileId, node), new MarkNodeAction(node, local.FileId, name)])
                : DecisionResult.Success("replacement + hashes differ — adopt node, trigger upload",
                    [new ConvertToPlaceholderAction(local.FileId, node, MarkInSync: false), new MarkNodeAction(node, local.FileId, name)], ReconcileItem(local.FileId));
        }
        return same
            ? DecisionResult.Success("untracked + name match, hashes match — adopt node",
                [new ConvertToPlaceholderAction(local.FileId, node), new MarkNodeAction(node, local.FileId, name)])
            : ConflictCopy(local, node, "untracked + name match, hashes differ — conflict copy, remote wins the name");
    }

    private static DecisionResult HandleUploadNew(ReconciliationSnapshot snapshot, LocalFile local)
    {
        if (local.IsPinStateExcluded)
        {
            return DecisionResult.NoOp("cannot upload — already excluded");
        }
        if (snapshot.IsReadOnly)
        {
            return DecisionResult.NoOp("cannot upload to a read-only journal — exclude", new SetExcludedPinStateAction(local.FileId));
        }
        if (Destination(snapshot, local) is not { } destination)
        {
            return DecisionResult.Abort("untracked + no remote match + parent unresolved");
        }
        return DecisionResult.Success("untracked + no remote match — dispatch AddNode", [], new AddNodeInput
        {
            FileId = local.FileId,
            NodeDestination = destination,
            FullPath = local.Path,
            FileSystemEntry = local.Entry,
            Usn = local.Usn,
        });
    }

    /// <summary>
    /// Both sides changed: equal content converges, differing content with local work to keep is
    /// moved aside as a conflict copy, anything else follows the remote.
    /// </summary>
    private static async Task<DecisionResult> HandleConflict(ReconciliationSnapshot snapshot, LocalFile local, Node node)
    {
        var resolution = local.IsDirectory ? ContentResolution.NoOp : await ResolveContent(snapshot, local).ConfigureAwait(false);
        if (resolution == ContentResolution.Conflict && local.HasContentToPreserve)
        {
            var folder = snapshot.RemoteChangeType.HasFlag(RemoteChangeType.PathChanged)
                ? Path.GetDirectoryName(TargetPath(snapshot, local, node))!
                : Path.GetDirectoryName(local.Path)!;
            return DecisionResult.Success("content CONFLICT — move aside, create placeholder",
                [new StripIdentityAction(local.FileId), new RenameToConflictAction(local.FileId, LocalPath.Parse(local.Path)), new CreatePlaceholderAction(node, folder)]);
        }

        var actions = new List<InlineAction>();
        var target = TargetPath(snapshot, local, node);
        var rename = snapshot.RemoteChangeType.HasFlag(RemoteChangeType.PathChanged) &&
                     !string.Equals(local.Path, target, StringComparison.OrdinalIgnoreCase);
        if (rename)
        {
            actions.Add(new RenameLocalAction(local.FileId, target));
        }
        // LocalWins leaves the file out of sync so that it uploads afterwards.
        actions.Add(new UpdatePlaceholderAction(local.FileId, node, rename ? Usn.Zero : local.Usn,
            Dehydrate: resolution == ContentResolution.RemoteWins, MarkInSync: resolution != ContentResolution.LocalWins));
        actions.Add(new MarkNodeAction(node, local.FileId, Path.GetFileName(target)));
        return local.IsDirectory && snapshot.RemoteChangeType.HasFlag(RemoteChangeType.JournalChanged)
            ? DecisionResult.Success($"content {resolution} — apply remote, rescan directory", actions, ScanDirectory(node, local.FileId))
            : DecisionResult.Success($"content {resolution} — apply remote", actions);
    }

    /// <summary>
    /// Classifies the content divergence against the marked (last agreed) hash.
    /// </summary>
    private static async Task<ContentResolution> ResolveContent(ReconciliationSnapshot snapshot, LocalFile local)
    {
        var remoteHash = snapshot.Remote is { } remote ? await remote.CurrentContentHash.Value.ConfigureAwait(false) : null;
        var markedHash = snapshot.Remote is { } marked ? await marked.MarkedContentHash.Value.ConfigureAwait(false) : null;
        var remoteChanged = !Equals(remoteHash, markedHash);
        var localHash = local.ContentHash?.Get(markedHash?.HashType ?? remoteHash?.HashType ?? HashType.Sha1);
        // A local hash that cannot be computed counts as unchanged, so the remote side decides.
        var localChanged = localHash is not null && !localHash.Equals(markedHash);
        if (!localChanged)
        {
            return remoteChanged ? ContentResolution.RemoteWins : ContentResolution.NoOp;
        }
        if (!remoteChanged)
        {
            return ContentResolution.LocalWins;
        }
        return localHash!.Equals(remoteHash) ? ContentResolution.Merge : ContentResolution.Conflict;
    }

    private static async Task<bool> ContentMatchesRemote(ReconciliationSnapshot snapshot, LocalFile local) =>
        local.ContentHash is { } probe && snapshot.Remote is { } remote &&
        HashMatches(probe, await remote.CurrentContentHash.Value.ConfigureAwait(false));

    /// <summary>
    /// The local hash is taken in the remote hash's type, so differing algorithms are never compared.
    /// </summary>
    private static bool HashMatches(HashProbe probe, ContentHash? remoteHash) =>
        remoteHash is not null && probe.Get(remoteHash.HashType) is { } localHash && localHash.Equals(remoteHash);

    private static DecisionResult ConflictCopy(LocalFile local, Node node, string reason) =>
        DecisionResult.Success(reason,
            [new RenameToConflictAction(local.FileId, LocalPath.Parse(local.Path)), new CreatePlaceholderAction(node, Path.GetDirectoryName(local.Path)!, node.NodeType == NodeType.Directory)]);

    /// <summary>
    /// The path the node should have locally: the resolved remote path, else the node's name
    /// beside the local file.
    /// </summary>
    private static string TargetPath(ReconciliationSnapshot snapshot, LocalFile local, Node node) =>
        snapshot.ResolvedRemotePath ?? Path.Combine(Path.GetDirectoryName(local.Path) ?? string.Empty, node.Name);

    /// <summary>
    /// Where a local entry uploads to: its parent's identity first, otherwise the remote parent node.
    /// </summary>
    private static NodeDestination? Destination(ReconciliationSnapshot snapshot, LocalFile local)
    {
        var name = local.Entry.Name;
        if (local.ParentIdentity is { } identity)
        {
            return NodeDestination.From(identity, name);
        }
        if (snapshot.Remote?.ParentNode is not { } parent)
        {
            return null;
        }
        var journalId = parent.MountedRoot?.JournalId ?? parent.Reference.JournalId;
        return new NodeDestination { JournalId = journalId, Name = name, ParentId = parent.MountedRoot is null ? parent.NodeId : journalId };
    }

    private static UpdateNodeInput UpdateNode(LocalFile local, Node node, NodeDestination destination, bool isMove, bool isRename) =>
        new()
        {
            FileId = local.FileId,
            NodeId = node.NodeId,
            Reference = node.Reference,
            Node = node,
            IsMove = isMove,
            IsRename = isRename,
            FullPath = local.Path,
            FileSystemEntry = local.Entry,
            Usn = local.Usn,
            NodeDestination = destination,
        };

    /// <summary>
    /// "report.txt" becomes "report (2).txt".
    /// </summary>
    private static string ConflictName(string name)
    {
        var extension = Path.GetExtension(name);
        return $"{name[..^extension.Length]} (2){extension}";
    }

    private static ReconcileFromLocalInput ReconcileItem(FileId fileId) => new() { FileId = fileId, Reason = "Dispatched reconcile" };

    private static DirectoryScanInput ScanDirectory(Node node, FileId fileId) => new() { FileId = fileId, DirectoryNode = node };
}
