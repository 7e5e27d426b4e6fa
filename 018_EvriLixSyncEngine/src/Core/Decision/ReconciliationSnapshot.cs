#nullable enable
using System;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Services;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// An immutable snapshot of all reads a routine needs to decide and execute a reconciliation.
/// </summary>
internal sealed record ReconciliationSnapshot
{
    public required LocalFile? Local { get; init; }
    public required RemoteFacts? Remote { get; init; }
    public required Permissions Permissions { get; init; }
    public required RemoteChangeType RemoteChangeType { get; init; }
    public required CollisionInfo? Collision { get; init; }
    public required bool IsInSyncRoot { get; init; }
    public required bool IsInSharedRootJournal { get; init; }

    /// <summary>
    /// Lazily resolved fact: the local path is marked with a different file than the remote node claims.
    /// </summary>
    public required Lazy<bool> HasDifferentLiveMarkedFile { get; init; }

    /// <summary>
    /// Lazily resolved facts about the remote destination.
    /// </summary>
    public required Lazy<Task<DestinationCollisionInfo>> DestinationCollision { get; init; }
    public required string? ResolvedRemotePath { get; init; }
    public JournalChange? Trigger { get; init; }

    /// <summary>
    /// A missing local file reads as Deleted; only an in-sync placeholder counts as unchanged, so
    /// any hydrated or out-of-sync entry is NotInSync.
    /// </summary>
    public LocalChangeType LocalChangeType =>
        Local == null
            ? LocalChangeType.Deleted
            : Local is { IsPlaceholder: true, InSync: true } ? LocalChangeType.None : LocalChangeType.NotInSync;

    /// <summary>
    /// An entry is tracked by its own identity, or failing that when the current remote node
    /// records this same file id locally.
    /// </summary>
    public bool IsTracked =>
        Local?.Identity != null || Local != null && Remote?.CurrentNode?.LocalNodeInfo?.FileId == Local.FileId;

    /// <summary>
    /// False when there is no marked node or it has no local info, so an unlinked path never
    /// reports a mismatch.
    /// </summary>
    public bool FileIdMismatch =>
        Local != null && Remote?.MarkedNode?.LocalNodeInfo is { } markedNodeInfo && Local.FileId != markedNodeInfo.FileId;

    /// <summary>
    /// Anything directly in the shared-folder journal directory is treated as read-only whatever
    /// the permissions say.
    /// </summary>
    public bool IsReadOnly => Permissions == Permissions.Read || IsInSharedRootJournal;

    /// <summary>
    /// Exclusion needs a local entry; a deleted file is never excluded, and read-only permission
    /// feeds the in-sync check in IsSelfExcluded.
    /// </summary>
    public bool IsExcluded => Local != null && (IsSelfExcluded(Local, Permissions == Permissions.Read, IsInSyncRoot) || IsSharedRootStowaway);

    /// <summary>
    /// The current remote node is linked to a different local file than the one found locally, and there
    /// is no collision.
    /// </summary>
    public bool IsReplacementFile =>
        Local != null && Remote?.CurrentNode is { LocalNodeInfo: { } localNodeInfo } && localNodeInfo.FileId != Local.FileId && Collision == null;

    /// <summary>
    /// Uses the local directory when a local path exists, else the remote path, which then must be
    /// set.
    /// </summary>
    public string? ResolvedParentPath =>
        Local?.Path is { } localPath ? System.IO.Path.GetDirectoryName(localPath) : System.IO.Path.GetDirectoryName(ResolvedRemotePath!);

    /// <summary>
    /// True when the local entry sits directly in the shared-folder journal directory, that directory is
    /// not a mounted root, and neither the marked node nor the local identity ties the entry to a mounted
    /// root or to that journal.
    /// </summary>
    private bool IsSharedRootStowaway =>
        Local?.ParentIdentity is { JournalId: var parentJournalId, MountedRootJournalId: var mountedRootJournalId } &&
        SharedRootJournalIdHint is { } journalIdHint &&
        parentJournalId == journalIdHint &&
        mountedRootJournalId == Guid.Empty &&
        Remote?.MarkedNode?.MountedRoot == null &&
        (Local.Identity?.MountedRootJournalId ?? Guid.Empty) == Guid.Empty &&
        Remote?.MarkedNode?.Reference.JournalId != journalIdHint &&
        Local.Identity?.JournalId != journalIdHint;

    /// <summary>
    /// The id of the shared-folder journal whose directory directly holds the local entry. Null when the
    /// journal is unknown.
    /// </summary>
    public required Guid? SharedRootJournalIdHint { get; init; }

    /// <summary>
    /// At the sync root only in-sync placeholder directories survive; read-only files that are out
    /// of sync are excluded so local edits never count as changes.
    /// </summary>
    internal static bool IsSelfExcluded(LocalFile local, bool isReadOnly, bool isInRoot) =>
        (isInRoot && local is not { IsPlaceholder: true, InSync: true, IsDirectory: true }) ||
        local.IsHidden ||
        local.IsReparseLink ||
        local.HasHardLinks ||
        isReadOnly && !local.InSync ||
        NamePatterns.IsExcludedName(System.IO.Path.GetFileName(local.Path));
}
