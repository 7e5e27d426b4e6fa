/*
 * Builds ReconciliationSnapshot values that pair the local state of a synced item with its current
 * and marked remote nodes. BuildFromLocalAsync starts from a journal change: it opens the item by
 * FileId and records path, attributes and placeholder identity in a LocalFile.
 * ResolveRemoteStateAsync then traces that identity, or looks an untracked item up by name under
 * its parent, to find nodes, ancestors and permissions. BuildFromRemoteAsync starts from a node
 * and finds the local file through its mark or, failing that, through the node's path. Both
 * compute RemoteChangeType, collision data and lazy probes that defer hashing and extra lookups
 * until read. BuildForMigrationAsync reuses the local path with a caller-supplied handle and
 * identity.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Encryption;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Decision;
using EvriLix.SyncEngine.Core.Services;
using Usn = EvriLix.Shared.Data.Usn;
using ICloudFilterApiV4 = EvriLix.Shared.Contracts.ICloudFilterApiV4;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;

namespace EvriLix.SyncEngine.Core.Snapshot;

internal sealed partial class SnapshotBuilder : ISnapshotBuilder
{
    /// <summary>
    /// Remote node store used to trace identities, find marked nodes, walk ancestors, list children
    /// and fetch remote content hashes.
    /// </summary>
    private readonly IRalveRiaJournalNodeOperations _ralveRia;
    private readonly ICloudFilterApiV4 _cfApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    /// <summary>
    /// Looked up per journal id; for mounted nodes the mounted root's journal is used instead of
    /// the node's own.
    /// </summary>
    private readonly IJournalPermissionCache _permissionCache;
    /// <summary>
    /// Supplies SharedRootJournalId, which sets IsInSharedRootJournal and is copied into each
    /// snapshot as a hint.
    /// </summary>
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly ILogger<SnapshotBuilder> _logger;

    #region Collision detection

    /// <summary>
    /// Looks for a second local file competing with the snapshot's node, in one of two cases, and
    /// classifies it with BuildCollisionInfoAsync. Returns null when neither case applies, when the
    /// collider lies outside the sync root or has an excluded name, or when it cannot be opened.
    /// </summary>
    private async Task<CollisionInfo?> DetectCollisionAsync(LocalFile? localState, Node? currentNode, bool localAtRemotePath, CancellationToken ct)
    {
        // No local or no current node — cannot collide.
        if (localState == null || currentNode == null)
        {
            return null;
        }

        FileId? colliderFileId;
        Guid? excludeNodeId;

        // The FileId that the current node's mark reserves; null when the node carries no
        // LocalNodeInfo.
        var reservedFileId = currentNode.LocalNodeInfo?.FileId;

        // Shadow case: the mark points at a different file than the local one, so that marked file
        // is the collider. With no node excluded, any identity on it that traces to a node counts
        // as alive.
        if (reservedFileId is { } markedFileId && markedFileId != localState.FileId)
        {
            _logger.LogTrace("[COLLISION] shadow case — local `{Local}` vs marked `{Marked}` on node `{NodeId}`", localState.FileId, markedFileId, currentNode.NodeId);

            colliderFileId = markedFileId;
            excludeNodeId = null;
        }
        else if (reservedFileId is null && localAtRemotePath)
        {
            // Unlinked case: the node has no mark, but the local file already sits at the node's
            // path (localAtRemotePath is BuildSnapshotAsync's pathMatches). The local file itself
            // is checked, with the node's own id excluded so its own placeholder reads as a self
            // match rather than a live rival.
            _logger.LogTrace("[COLLISION] unlinked-local case — `{Local}` at remote path, node `{NodeId}` has no mark", localState.FileId, currentNode.NodeId);

            colliderFileId = localState.FileId;
            excludeNodeId = currentNode.NodeId;

        }
        else
        {
            // The mark equals the local FileId, or there is no mark and the paths differ: nothing
            // to check.
            return null;
        }

        try
        {
            // openReparsePoint opens a link itself rather than its target, so the link's own path
            // and attributes get classified.
            using var colliderHandle = _pathProvider.OpenHandle(
                colliderFileId.Value,
                DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete,
                backupSemantics: true,
                isAsync: false,
                throwOnError: true,
                openReparsePoint: true);

            var path = _fileOps.GetFilePathByHandle(colliderHandle);

            // A FileId can resolve to a path outside the sync root; such files are not treated as
            // collisions.
            if (!path.StartsWith(_pathProvider.GetRootPath(), StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogTrace("[COLLISION] `{FileId}` collider path `{Path}` outside sync root — ignored", colliderFileId, path);
                return null;
            }

            if (NamePatterns.IsExcludedName(Path.GetFileName(path)))
            {
                _logger.LogTrace("[COLLISION] `{FileId}` collider name `{Name}` excluded — ignored", colliderFileId, Path.GetFileName(path));
                return null;
            }

            return await BuildCollisionInfoAsync(colliderHandle, colliderFileId.Value, localState.IsDirectory, excludeNodeId, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException or IOException or UnauthorizedAccessException)
        {
            // Open or query failures mean the collider is gone or unreadable, which is reported as
            // no collision.
            return null;
        }
    }

    /// <summary>
    /// Remote-side collision check. Whatever occupies the node's local path is opened by FileId and
    /// classified. The node's own id is excluded, so a placeholder of this very node comes back
    /// with IsSelfMatch set.
    /// </summary>
    private async Task<CollisionInfo?> DetectCollisionByPathAsync(Node node, Node[] ancestors, CancellationToken ct)
    {
        var targetPath = _pathProvider.FromAncestors(ancestors);

        // Nothing valid at the path means no collision and no further file operations.
        if (!_fileOps.ValidItemExists(targetPath))
        {
            return null;
        }

        try
        {
            var colliderFileId = _fileOps.GetFileId(targetPath);

            _logger.LogTrace("[COLLISION] path-based — collider `{FileId}` at `{Path}` for node `{NodeId}`", colliderFileId, targetPath, node.NodeId);

            using var colliderHandle = _pathProvider.OpenHandle(
                colliderFileId,
                DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete,
                backupSemantics: true,
                isAsync: false,
                throwOnError: true,
                openReparsePoint: true);

            return await BuildCollisionInfoAsync(
                    colliderHandle,
                    colliderFileId,
                    node.NodeType == NodeType.Folder,
                    excludeNodeId: node.NodeId,
                    ct)
                .ConfigureAwait(false);
        }
        catch (Exception e) when (e is FileNotFoundException or IOException or UnauthorizedAccessException)
        {
            // Covers the item vanishing between the existence check and the open;
            // DirectoryNotFoundException derives from IOException and lands here too.
            _logger.LogDebug(e, "Collider disappeared during resolution for `{NodeName}`", node.Name);
            return null;
        }
    }

    /// <summary>
    /// Classifies a collider <see cref="CollisionInfo"/>: identity-alive bit (ralveria <c>TraceNode</c> returned a <c>Node</c> — distinguishes a stale placeholder
    /// from a live one) and type match (<c>IsDirectory</c> on NodeType agreement). Self-match is true when the collider placeholder's <c>NodeId</c> equals
    /// <paramref name="excludeNodeId"/> (skip-shadow case).
    /// </summary>
    private async Task<CollisionInfo> BuildCollisionInfoAsync(
        SafeHandle colliderHandle,
        FileId colliderFileId,
        bool isSourceDirectory,
        Guid? excludeNodeId,
        CancellationToken ct)
    {
        // null for a non-placeholder, in which case no identity is traced and both identity flags
        // stay false.
        var colliderPlaceholder = _cfApi.GetBasicPlaceholderInfo(colliderHandle);
        var colliderIsPlaceholder = colliderPlaceholder is not null;
        var colliderIdentityAlive = false;
        var isSelfMatch = false;

        if (colliderPlaceholder is not null)
        {
            var colliderNode = (await _ralveRia.TraceNode(colliderPlaceholder.FileIdentity, ct).Operation.Invoke().ConfigureAwait(false)).Node;
            isSelfMatch = colliderPlaceholder.FileIdentity.NodeId == excludeNodeId;
            // Alive means the identity traced to a node and that node is not the excluded one.
            // Example: excludeNodeId X with a placeholder tracing to X gives selfMatch true and
            // alive false; with excludeNodeId null, any traced node is alive.
            colliderIdentityAlive = colliderNode is not null && (excludeNodeId is null || colliderNode.NodeId != excludeNodeId.Value);
        }

        var colliderInfo = _fileOps.GetHandleInfo(colliderHandle);
        // Compares the source's directory flag with the collider's Directory attribute; a folder
        // against a file gives false.
        var colliderSameType = isSourceDirectory == colliderInfo.Attributes.HasFlag(FileAttributesEx.Directory);

        _logger.LogTrace("[COLLISION] `{FileId}` classified: placeholder={Placeholder} aliveIdentity={Alive} sameType={SameType} selfMatch={Self}",
            colliderFileId, colliderIsPlaceholder, colliderIdentityAlive, colliderSameType, isSelfMatch);

        // Offline colliders get no hash probe, so their content is never read here; other
        // colliders get a probe that hashes only on demand.
        return new CollisionInfo
        {
            ColliderFileId = colliderFileId,
            ColliderIsPlaceholder = colliderIsPlaceholder,
            ColliderIdentityAlive = colliderIdentityAlive,
            ColliderSameType = colliderSameType,
            ColliderContentHash = colliderInfo.Attributes.HasFlag(FileAttributesEx.Offline)
                ? null
                : new HashProbe(CreateLocalHashProvider(colliderFileId, ct)),
            IsSelfMatch = isSelfMatch,
        };
    }

    #endregion

    /// <summary>
    /// Only stores the collaborators; no I/O happens until a Build method is called.
    /// </summary>
    public SnapshotBuilder(
        IRalveRiaJournalNodeOperations ralveRia,
        ICloudFilterApiV4 cfApi,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        IJournalPermissionCache permissionCache,
        IRalveRiaJournalInfo journalInfo,
        ILogger<SnapshotBuilder> logger)
    {
        _ralveRia = ralveRia;
        _cfApi = cfApi;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _permissionCache = permissionCache;
        _journalInfo = journalInfo;
        _logger = logger;
    }

    /// <summary>
    /// Entry point for local journal changes. It builds the LocalFile first, then maps that outcome
    /// to a SnapshotResult. The drive handle stays open for the whole call, including the awaited
    /// remote work.
    /// </summary>
    public async Task<SnapshotResult> BuildFromLocalAsync(JournalChange change, CancellationToken ct)
    {
        using var driveHandle = _pathProvider.GetSyncRootDriveHandle();

        // Runs outside the try, so the UnreachableAncestorException handler below applies only to
        // the snapshot-building calls in the switch.
        var result = BuildLocalFile(driveHandle, change, ct);

        try
        {
            switch (result)
            {
                case LocalFileResult.Locked l:
                    _logger.LogTrace("[SNAPSHOT] local `{FileId}` locked, retry — {Reason}", change.FileId, l.Reason);
                    // Locked covers sharing violations, access denial and unreadable state; its
                    // reason text is passed on with the retry.
                    return new SnapshotResult.RetryLater(l.Reason);

                case LocalFileResult.Gone:
                    _logger.LogTrace("[SNAPSHOT] local `{FileId}` gone — building remote-only snapshot", change.FileId);
                    // With no local state and no identity, ResolveRemoteStateAsync looks nothing
                    // up. The snapshot therefore carries no nodes, Write permissions and
                    // RemoteChangeType.None.
                    return await BuildSnapshotAsync(null, null, change, ct).ConfigureAwait(false);

                case LocalFileResult.Found found:
                    _logger.LogTrace(
                        "[SNAPSHOT] local `{FileId}` found path=`{Path}` identity=`{Identity}`",
                        change.FileId, found.State.Path, found.Identity?.ToString() ?? "<none>");
                    return await BuildSnapshotAsync(found.State, found.Identity, change, ct).ConfigureAwait(false);

                case LocalFileResult.CorruptIdentity corrupt:
                    _logger.LogTrace("[SNAPSHOT] local `{FileId}` corrupt identity at `{Path}` dehydrated={Dehydrated}", change.FileId, corrupt.Path, corrupt.IsDehydrated);
                    // Corrupt placeholder metadata is passed through unresolved, with the Offline
                    // attribute reported as IsDehydrated and the original exception attached.
                    return new SnapshotResult.CorruptIdentity(corrupt.FileId, corrupt.Path, corrupt.IsDehydrated, corrupt.Exception);

                default:
                    // Reached only for a LocalFileResult type not listed above.
                    throw new InvalidOperationException($"Unexpected LocalFileResult: {result.GetType().Name}");
            }
        }
        catch (UnreachableAncestorException)
        {
            // GetNodeAncestors can throw UnreachableAncestorException when the mark is
            // orphaned mid-walk (peer just deleted it, no journal yet).
            // Retry, don't Skip: a follow-up event replays the same state, so skipping here
            // would lose the signal.
            _logger.LogTrace(
                "[SNAPSHOT] `{FileId}` ancestors unreachable during NotInSync — retry",
                change.FileId);
            return new SnapshotResult.RetryLater("ancestors unreachable while local NotInSync");
        }
    }

    /// <summary>
    /// Turns local state and identity into a Ready snapshot, or a Skip when a present local file's
    /// identity is unknown remotely. Remote state is resolved first, then change flags, then
    /// collision detection. The probes are wired in last, and none of them run during this call.
    /// </summary>
    private async Task<SnapshotResult> BuildSnapshotAsync(
        LocalFile? localState,
        FileIdentityV4? identity,
        JournalChange change,
        CancellationToken ct)
    {
        // parentNodeOverride is set only for an untracked item whose parent resolved but whose own
        // node did not.
        var (currentNode, markedNode, ancestors, markedAncestors, parentNodeOverride, permissions, isUnregisteredIdGone)
            = await ResolveRemoteStateAsync(identity, localState, change, ct).ConfigureAwait(false);

        // An identity that ralveria has never registered has nothing to reconcile against. This
        // applies only when a local file exists. Without one, the flow continues as a remote-only
        // snapshot.
        if (isUnregisteredIdGone && localState is not null)
        {
            _logger.LogTrace("[SNAPSHOT] `{FileId}` traced identity not in ralveria — skipping reconcile", change.FileId);
            return new SnapshotResult.Skip("traced identity not in ralveria");
        }

        // Ancestor lists end with the node itself, so the parent is the second-to-last entry.
        // Example: [root, docs, report] gives docs; a single-entry or null list gives no parent.
        var parentNode = ancestors is { Length: >= 2 } ? ancestors[^2] : null;
        var markedParentNode = markedAncestors is { Length: >= 2 } ? markedAncestors[^2] : null;

        // The probes are Lazy, so a remote hash is fetched only if ComputeRemoteChangeTypeAsync or
        // a later consumer reads them.
        var currentContentHash = currentNode is null ? NullHashProbe : new Lazy<Task<ContentHash?>>(() => _ralveRia.GetContentHash(currentNode));
        // Without a marked node the local identity itself is hashed, so the marked side still has
        // a hash to compare.
        var markedContentHash = markedNode is not null
            ? new Lazy<Task<ContentHash?>>(() => _ralveRia.GetContentHash(markedNode))
            : identity is { } hardDeleteRef
                ? new Lazy<Task<ContentHash?>>(() => _ralveRia.GetContentHash(hardDeleteRef))
                : NullHashProbe;

        var remoteChangeType = await ComputeRemoteChangeTypeAsync(
            currentNode, markedNode, parentNode, markedParentNode, identity, currentContentHash, markedContentHash).ConfigureAwait(false);

        // The local path the current node would occupy, built from its ancestors; null when
        // ancestors were not resolved.
        var resolvedLocalPath = ancestors is not null ? _pathProvider.FromAncestors(ancestors) : null;
        // Compares the local path with that path, ignoring case; false when either side is absent.
        var pathMatches = localState is not null
            && resolvedLocalPath is not null
            && string.Equals(localState.Path, resolvedLocalPath, StringComparison.OrdinalIgnoreCase);
        if (localState is not null && currentNode is not null && !pathMatches && resolvedLocalPath is not null)
        {
            _logger.LogTrace("[SNAPSHOT] `{FileId}` path diverged: local=`{Local}` remote=`{Remote}`",
                change.FileId, localState.Path, resolvedLocalPath);
        }

        // pathMatches tells DetectCollisionAsync that the local file already occupies the node's
        // path.
        var detectedCollisionInfo = await DetectCollisionAsync(localState, currentNode, pathMatches, ct).ConfigureAwait(false);

        // False when there is no local file.
        var isInSyncRoot = localState is not null && _pathProvider.IsInRoot(localState.Path);
        // True only when the parent is not a mounted root and belongs to the shared root journal;
        // false when there is no parent.
        var isInSharedRootJournal = parentNode is { MountedRoot: null } && parentNode.Reference.JournalId == _journalInfo.SharedRootJournalId;
        // ParentNodeOverride and Trigger are set only on this local path; BuildFromRemoteAsync
        // leaves them unset.
        var reconSnapshot = new ReconciliationSnapshot
        {
            Local = localState,
            Remote = new RemoteFacts
            {
                CurrentNode = currentNode,
                MarkedNode = markedNode,
                Ancestors = ancestors,
                MarkedAncestors = markedAncestors,
                ParentNodeOverride = parentNodeOverride,
                CurrentContentHash = currentContentHash,
                MarkedContentHash = markedContentHash,
            },
            Permissions = permissions,
            RemoteChangeType = remoteChangeType,
            Collision = detectedCollisionInfo,
            IsInSyncRoot = isInSyncRoot,
            IsInSharedRootJournal = isInSharedRootJournal,
            HasDifferentLiveMarkedFile = CreateHasDifferentLiveMarkedFileProbe(localState, markedNode),
            DestinationCollision = CreateDestinationCollisionProbe(localState, currentNode),
            ResolvedRemotePath = resolvedLocalPath,
            SharedRootJournalIdHint = _journalInfo.SharedRootJournalId,
            Trigger = change,
        };

        // The guard avoids evaluating and boxing this long argument list when Debug logging is
        // off.
        if (_logger.IsEnabled(LogLevel.Debug))
        {
            _logger.LogDebug(
                "Snapshot for `{FileId}`: path=`{Path}` ph=`{IsPlaceholder}` sync=`{InSync}` dir=`{IsDirectory}` size=`{Size}` hidden=`{IsHidden}` reparseLink=`{IsReparseLink}` hardLinks=`{HasHardLinks}` pinExcluded=`{IsPinStateExcluded}` parentJournal=`{ParentJournal}` parentSeq=`{ParentSeq}` parentMounted=`{ParentMounted}` node=`{NodeId}` seq=`{Sequence}` marked=`{Marked}` tracked=`{Tracked}` local=`{LocalChange}` remote=`{RemoteChange}` excluded=`{IsExcluded}` readOnly=`{IsReadOnly}` collision=`{Collision}`",
                change.FileId,
                localState?.Path,
                localState?.IsPlaceholder,
                localState?.InSync,
                localState?.IsDirectory,
                localState?.Size,
                localState?.IsHidden,
                localState?.IsReparseLink,
                localState?.HasHardLinks,
                localState?.IsPinStateExcluded,
                localState?.ParentIdentity?.JournalId,
                localState?.ParentIdentity?.Sequence,
                localState?.ParentIdentity?.MountedRootJournalId,
                currentNode?.NodeId,
                currentNode?.Reference.Sequence,
                markedNode?.Reference.Sequence,
                reconSnapshot.IsTracked,
                reconSnapshot.LocalChangeType,
                remoteChangeType,
                reconSnapshot.IsExcluded,
                reconSnapshot.IsReadOnly,
                detectedCollisionInfo is not null);
        }

        return new SnapshotResult.Ready(reconSnapshot);
    }

    /// <summary>
    /// A single shared probe whose task completes with null, used wherever a side has nothing to
    /// hash; ContentChanged can never come from it.
    /// </summary>
    private static readonly Lazy<Task<ContentHash?>> NullHashProbe = new(() => Task.FromResult<ContentHash?>(null));

    /// <summary>
    /// Returns a probe that lazily checks whether a different live placeholder holds the LocalNodeInfo.
    /// Returns no-collision when the marked node has no LocalNodeInfo, the FileIds match, or local state
    /// is unresolvable.
    /// </summary>
    private Lazy<bool> CreateHasDifferentLiveMarkedFileProbe(LocalFile? localState, Node? markedNode)
    {
        if (localState is null || markedNode?.LocalNodeInfo is not { } markedLocalInfo)
        {
            return new Lazy<bool>(() => false);
        }

        if (localState.FileId == markedLocalInfo.FileId)
        {
            return new Lazy<bool>(() => false);
        }

        // Opens the marked FileId with no access rights and without throwing; a valid handle means
        // that other file still exists. This runs only when the Lazy is read.
        return new Lazy<bool>(() =>
        {
            using var handle = _pathProvider.OpenHandle(
                markedLocalInfo.FileId,
                DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete,
                backupSemantics: true,
                isAsync: false,
                throwOnError: false);

            return !handle.IsInvalid;
        });
    }

    /// <summary>
    /// Builds a deferred lookup for a remote node, other than currentNode, that has the local
    /// file's name under the remote counterpart of its local parent.
    /// </summary>
    private Lazy<Task<DestinationCollisionInfo?>> CreateDestinationCollisionProbe(LocalFile? localState, Node? currentNode)
    {
        // Without a local parent identity there is no destination to search, so the probe yields
        // null.
        if (localState?.ParentIdentity is not { } parentIdentity)
        {
            return new Lazy<Task<DestinationCollisionInfo?>>(() => Task.FromResult<DestinationCollisionInfo?>(null));
        }

        // The rename target lives in the mounted root's own journal
        // (parent: MountedRootJournalId / MountedRootNodeId on the underlying Journal node).
        // Detection must search that journal — searching parentIdentity.JournalId (the host)
        // misses any node sitting at the mounted-root path itself, since those have a JournalId
        // mismatch with the host's. Fallback to the host when the target isn't mounted.
        var destJournalId = parentIdentity.MountedRootJournalId == Guid.Empty
            ? parentIdentity.JournalId
            : parentIdentity.MountedRootJournalId;
        // A mounted root's own journal has its parent anchored at the mounted root itself — the host's
        // NodeId is a child-of-self link, useless for sibling search. Use NodeId only for
        // non-mounted entries where the destination parent IS the host folder.
        var destParentId = parentIdentity.MountedRootJournalId == Guid.Empty
            ? parentIdentity.NodeId
            : parentIdentity.MountedRootJournalId;
        // The local file's current name is the name searched for.
        var destName = Path.GetFileName(localState.Path);
        var currentNodeId = currentNode?.NodeId;

        return new Lazy<Task<DestinationCollisionInfo?>>(async () =>
        {
            // Raw-match probe (no ralveria visibility filter, no DE enumeration cursor advance),
            // scoped to the destination's own journal + parent.
            var matches = await _ralveRia.FindNodesByNameRaw(destJournalId, destName, destParentId).ConfigureAwait(false);

            if (matches.Length == 0)
            {
                return null;
            }

            // The current node is skipped, because finding itself at its own destination is not a
            // collision. The first other match is the blocker, and the order is whatever ralveria
            // returned.
            var blockerFile = GetFirstBlockerFile(matches, currentNodeId);

            if (blockerFile is null)
            {
                return null;
            }

            // Checks the blocker's own mark so consumers can see whether the blocker still has a
            // file on disk.
            var blockerMarkedFileMissing = IsMarkedFileMissing(blockerFile);

            return new DestinationCollisionInfo
            {
                Node = blockerFile,
                MarkedFileMissing = blockerMarkedFileMissing,
            };
        });
    }

    /// <summary>
    /// Example: matches [current, B, C] give B. With currentNodeId null the first match is
    /// returned, and a list holding only the current node gives null.
    /// </summary>
    private static Node? GetFirstBlockerFile(Node[] matches, Guid? currentNodeId)
    {
        foreach (var node in matches)
        {
            if (currentNodeId is { } currentId && node.NodeId == currentId)
            {
                continue;
            }

            return node;
        }

        return null;
    }

    /// <summary>
    /// A blocker without a mark reports false, since it has no marked file to lose. Otherwise the
    /// mark's FileId is opened without throwing, and an invalid handle means the file is missing.
    /// </summary>
    private bool IsMarkedFileMissing(Node blockerFile)
    {
        if (blockerFile.LocalNodeInfo is not { } locNode)
        {
            return false;
        }

        using var handle = _pathProvider.OpenHandle(
                        locNode.FileId,
                        DesiredAccess.None,
                        FileShare.ReadWrite | FileShare.Delete,
                        backupSemantics: true,
                        isAsync: false,
                        throwOnError: false);

        return handle.IsInvalid;
    }

    /// <summary>
    /// Opens the changed item by FileId relative to the sync root drive and reads everything needed
    /// into a LocalFileResult. Open failures split into Gone (not found) and Locked (I/O or access
    /// errors). Once the item is open, any other read failure also becomes Locked, so the change is
    /// retried.
    /// </summary>
    private LocalFileResult BuildLocalFile(SafeHandleReference driveHandle, JournalChange change, CancellationToken ct)
    {
        // Single open for the entire local snapshot lifetime. Held through every Get* call below
        // and disposed at end of method. Do NOT release before Build completes.
        SafeHandle handle;

        try
        {
            handle = _fileOps.OpenHandle(
                driveHandle,
                change.FileId,
                DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            return new LocalFileResult.Gone();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _logger.LogDebug(e, "File `{FileId}` locked/inaccessible, will retry", change.FileId);
            return new LocalFileResult.Locked($"File {change.FileId} locked: {e.Message}");
        }

        try
        {
            var path = _fileOps.GetFilePathByHandle(handle);

            // A FileId that now resolves outside the sync root is treated as Gone.
            if (!path.StartsWith(_pathProvider.GetRootPath(), StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogDebug("File `{FileId}` resolved to `{Path}` outside sync root, skipping", change.FileId, path);
                return new LocalFileResult.Gone();
            }

            var info = _fileOps.GetHandleInfo(handle);

            StandardPlaceholderInfo<FileIdentityV4>? placeholderInfo;
            try
            {
                placeholderInfo = _cfApi.GetStandardPlaceholderInfo(handle);
            }
            catch (InvalidPlaceholderMetadataException ex)
            {
                // Bad placeholder metadata becomes CorruptIdentity instead of a retry.
                return new LocalFileResult.CorruptIdentity(change.FileId, path, info.Attributes.HasFlag(FileAttributesEx.Offline), ex);
            }

            var localFile = BuildLocalFileRecord(handle, change.FileId, path, info, placeholderInfo, change.ParentId, change.ParentIdentityHint, ct);
            return new LocalFileResult.Found(localFile, localFile.Identity);
        }
        catch (Exception e)
        {
            // Catches every other failure after the open, including failures inside
            // BuildLocalFileRecord.
            _logger.LogWarning(e, "Failed to read local state for `{FileId}`, will retry", change.FileId);
            return new LocalFileResult.Locked($"File {change.FileId} unreadable: {e.Message}");
        }
        finally
        {
            // Runs on every exit after a successful open, so the handle is released before any
            // remote work starts.
            handle.Dispose();
        }
    }

    /// <summary>
    /// Assembles a LocalFile from an already-open handle. The parent identity comes from
    /// parentIdentityHint first, then from overrideParentFileId, then from the USN record's parent.
    /// Example: with no hint and overrideParentFileId null, usn.ParentFileId is resolved.
    /// </summary>
    private LocalFile BuildLocalFileRecord(
        SafeHandle handle,
        FileId fileId,
        string path,
        FileHandleInfo info,
        StandardPlaceholderInfo<FileIdentityV4>? placeholderInfo,
        FileId? overrideParentFileId,
        FileIdentityV4? parentIdentityHint,
        CancellationToken ct)
    {
        var usn = _fileOps.GetUsn(handle);
        var effectiveParentIdentity = parentIdentityHint ?? ResolveParentIdentity(overrideParentFileId ?? usn.ParentFileId);

        // HasHardLinks needs two or more links. InSync is false for a non-placeholder, because a
        // null state compared with InSync is false. Offline files get no content hash probe.
        return new LocalFile
        {
            FileId = fileId,
            Path = path,
            Entry = info.ToFileSystemEntry(),
            IsPlaceholder = placeholderInfo is not null,
            InSync = placeholderInfo?.InSyncState == FileInSyncState.InSync,
            HasHardLinks = info.NumberOfLinks > 1,
            Usn = usn.Usn,
            ContentHash = info.Attributes.HasFlag(FileAttributesEx.Offline)
                ? null
                : new HashProbe(CreateLocalHashProvider(fileId, ct)),
            Identity = placeholderInfo?.FileIdentity,
            ParentIdentity = effectiveParentIdentity,
        };
    }

    /// <summary>
    /// Entry point for remote node changes. It finds the node's mark, resolves the local file
    /// through it, walks ancestors, and falls back to a path-based collision check when no local
    /// file was found. Returns RetryLater when the marked file is locked or nothing locates the
    /// node, and Skip when the node disappears mid-walk.
    /// </summary>
    public async Task<SnapshotResult> BuildFromRemoteAsync(Node node, CancellationToken ct)
    {
        var markedNode = await _ralveRia.FindMarkedNode(node).ConfigureAwait(false);
        // The node's own mark takes precedence over the marked node's.
        var markedFileId = node.LocalNodeInfo?.FileId ?? markedNode?.LocalNodeInfo?.FileId;

        LocalFile? localState = null;
        FileIdentityV4? localIdentity = null;
        CollisionInfo? pathCollision = null;

        if (markedFileId is { } fid)
        {
            // Gone matches no case, so localState stays null and markedNode is kept. StaleMark
            // drops the marked node because the file does not belong to this node.
            switch (ResolveLocalFileForRemote(node, fid, ct))
            {
                case RemoteFileResolution.Locked l:
                    return new SnapshotResult.RetryLater(l.Reason);
                case RemoteFileResolution.StaleMark:
                    markedNode = null;
                    break;
                case RemoteFileResolution.Found f:
                    localState = f.State;
                    localIdentity = f.Identity;
                    break;
            }
        }

        Node[]? ancestors;

        // A deleted node throws UnreachableAncestorException — normal during concurrent local+remote delete.
        try
        {
            ancestors = await _ralveRia.GetNodeAncestors(node).ConfigureAwait(false);
        }
        catch (UnreachableAncestorException a)
        {
            _logger.LogDebug(a, "Remote node {NodeId} `{NodeName}` deleted during snapshot build, skipping", node.NodeId, node.Name);
            return new SnapshotResult.Skip($"remote node {node.NodeId} deleted concurrently");
        }

        // With neither a remote path nor a local file, nothing can be reconciled yet.
        if (ancestors is null && localState is null)
        {
            _logger.LogWarning("Unreachable ancestor for node {NodeId}, aborting", node.NodeId);
            return new SnapshotResult.RetryLater("unreachable ancestor");
        }

        // Path-based collision detection — only when no local file was resolved from the mark.
        if (localState is null && ancestors is not null)
        {
            pathCollision = await DetectCollisionByPathAsync(node, ancestors, ct).ConfigureAwait(false);

            // A self match means the path holds this node's own placeholder.
            if (pathCollision is { IsSelfMatch: true })
            {
                // The placeholder at this path belongs to the same node. Seed localState
                // from it instead of reporting a collision.
                try
                {
                    using var selfHandle = _pathProvider.OpenHandle(
                        pathCollision.ColliderFileId,
                        DesiredAccess.None,
                        FileShare.ReadWrite | FileShare.Delete,
                        backupSemantics: true,
                        isAsync: false,
                        throwOnError: true);

                    // If this open or read fails with a listed exception, the self-match collision
                    // stays in pathCollision.
                    var selfState = BuildLocalFileFromHandle(selfHandle, pathCollision.ColliderFileId, ct);
                    localState = selfState;
                    localIdentity = selfState.Identity;
                    pathCollision = null;
                }
                catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or IOException or UnauthorizedAccessException)
                {
                    _logger.LogDebug(ex, "Self-match placeholder vanished during snapshot build for `{NodeId}`", node.NodeId);
                }
            }
        }

        // SequenceDiffers gate: null markedAncestors when ralveria sequence is unchanged — cheap when marks are stable but ancestors aren't.
        Node[]? markedAncestors = null;

        // markedNode comes from FindMarkedNode. Unlike ResolveRemoteStateAsync, which passes
        // the current node, this overload walks from the marked node.
        if (markedNode is not null && SequenceDiffers(node, markedNode))
        {
            try
            {
                markedAncestors = await _ralveRia.GetNodeMarkedAncestors(markedNode).ConfigureAwait(false);
            }
            catch (UnreachableAncestorException ua)
            {
                _logger.LogDebug(ua, "Unreachable marked ancestors for `{NodeName}`", node.Name);
            }
        }

        // The second-to-last ancestor is the parent, as in BuildSnapshotAsync.
        Node? parentNode = ancestors is { Length: >= 2 } ? ancestors[^2] : null;
        Node? markedParentNode = markedAncestors is { Length: >= 2 } ? markedAncestors[^2] : null;

        // The current probe always targets node; unlike in BuildSnapshotAsync, the marked probe
        // has no identity fallback here.
        var currentContentHash = new Lazy<Task<ContentHash?>>(() => _ralveRia.GetContentHash(node));
        var markedContentHash = markedNode is not null
            ? new Lazy<Task<ContentHash?>>(() => _ralveRia.GetContentHash(markedNode))
            : NullHashProbe;

        var remoteChangeType = await ComputeRemoteChangeTypeAsync(
            node, markedNode, parentNode, markedParentNode, localIdentity, currentContentHash, markedContentHash).ConfigureAwait(false);

        var resolvedPath = ancestors is not null ? _pathProvider.FromAncestors(ancestors) : null;
        // Permissions come from the mounted root's journal when the node has one, else from the
        // node's own journal.
        var permissionJournalId = node.MountedRoot?.JournalId ?? node.Reference.JournalId;
        var isInSyncRoot = localState is not null && _pathProvider.IsInRoot(localState.Path);
        var isInSharedRootJournal = parentNode is { MountedRoot: null } && parentNode.Reference.JournalId == _journalInfo.SharedRootJournalId;
        var perms = await _permissionCache.GetPermissionsAsync(permissionJournalId).ConfigureAwait(false);
        var reconSnapshot = new ReconciliationSnapshot
        {
            Local = localState,
            IsInSyncRoot = isInSyncRoot,
            IsInSharedRootJournal = isInSharedRootJournal,
            Remote = new RemoteFacts
            {
                CurrentNode = node,
                MarkedNode = markedNode,
                Ancestors = ancestors,
                MarkedAncestors = markedAncestors,
                CurrentContentHash = currentContentHash,
                MarkedContentHash = markedContentHash,
            },
            Permissions = perms,
            RemoteChangeType = remoteChangeType,
            Collision = pathCollision,
            HasDifferentLiveMarkedFile = CreateHasDifferentLiveMarkedFileProbe(localState, markedNode),
            ResolvedRemotePath = resolvedPath,
            DestinationCollision = CreateDestinationCollisionProbe(localState, node),
            SharedRootJournalIdHint = _journalInfo.SharedRootJournalId,
        };

        return new SnapshotResult.Ready(reconSnapshot);
    }

    /// <summary>
    /// Builds a snapshot for an item whose handle and identity the caller already holds. The local
    /// side is forced to InSync with no content hash, and a synthetic no-change JournalChange is
    /// used. Any result other than Ready throws.
    /// </summary>
    internal async Task<ReconciliationSnapshot> BuildForMigrationAsync(
        SafeHandle handle,
        FileId fileId,
        FileIdentityV4 identity,
        CancellationToken ct)
    {
        // Setting ContentHash to null replaces the local hash probe, so no local content is
        // hashed.
        var localState = BuildLocalFileFromHandle(handle, fileId, ct) with { InSync = true, ContentHash = null };

        // ParentId is default, but because identity is set, ResolveRemoteStateAsync takes the
        // traced branch and never reads it.
        var change = new JournalChange
        {
            FileId = fileId,
            Changes = FileJournalChangeType.None,
            RawReason = JournalChangeReason.None,
            Attributes = FileAttributesEx.None,
            ParentId = default,
            Timestamp = DateTime.UtcNow,
        };

        var result = await BuildSnapshotAsync(localState, identity, change, ct).ConfigureAwait(false);

        if (result is not SnapshotResult.Ready { Snapshot: var snapshot })
        {
            // Receiving Skip or RetryLater here, for example for an identity ralveria does not
            // know, is a hard error for migration.
            throw new InvalidOperationException($"BuildForMigrationAsync expected Ready snapshot, got {result.GetType().Name}");
        }

        // The remote path keeps the local folder and takes the node's name. Example: local
        // root\a\old.txt with node name new.txt gives root\a\new.txt; a null directory name
        // becomes empty.
        if (snapshot.Remote.CurrentNode is { } currentNode)
        {
            var localParent = Path.GetDirectoryName(localState.Path) ?? "";
            return snapshot with { ResolvedRemotePath = Path.Combine(localParent, currentNode.Name) };
        }

        return snapshot;
    }

    /// <summary>
    /// Builds a local file snapshot from an already-open handle.
    /// </summary>
    private LocalFile BuildLocalFileFromHandle(SafeHandle handle, FileId fileId, CancellationToken ct)
    {
        var path = _fileOps.GetFilePathByHandle(handle);
        var info = _fileOps.GetHandleInfo(handle);
        // Unlike in BuildLocalFile, an InvalidPlaceholderMetadataException is not caught here and
        // reaches the caller.
        var placeholderInfo = _cfApi.GetStandardPlaceholderInfo(handle);

        // No override or hint is passed, so the parent identity comes from the USN record's parent
        // FileId.
        return BuildLocalFileRecord(handle, fileId, path, info, placeholderInfo, null, null, ct);
    }

    /// <summary>
    /// Opens the file a node's mark points at and checks that it still belongs to that node. Here
    /// an IOException on open means Gone and only access denial means Locked, whereas
    /// BuildLocalFile retries I/O errors.
    /// </summary>
    private RemoteFileResolution ResolveLocalFileForRemote(Node node, FileId fileId, CancellationToken ct)
    {
        SafeHandle handle;

        try
        {
            handle = _pathProvider.OpenHandle(
                fileId,
                DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete,
                backupSemantics: true,
                isAsync: false,
                throwOnError: true);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or IOException)
        {
            return new RemoteFileResolution.Gone();
        }
        catch (UnauthorizedAccessException ex)
        {
            _logger.LogDebug(ex, "File `{FileId}` locked during remote entry, will retry", fileId);
            return new RemoteFileResolution.Locked($"File {fileId} locked: {ex.Message}");
        }

        using (handle)
        {
            try
            {
                var path = _fileOps.GetFilePathByHandle(handle);

                if (!path.StartsWith(_pathProvider.GetRootPath(), StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogDebug("File `{FileId}` resolved to `{Path}` outside sync root, treating as gone", fileId, path);
                    return new RemoteFileResolution.Gone();
                }

                var placeholderInfo = _cfApi.GetBasicPlaceholderInfo(handle);

                // A placeholder owned by another node means the mark is stale for this node.
                if (placeholderInfo is not null && placeholderInfo.FileIdentity.NodeId != node.NodeId)
                {
                    _logger.LogWarning("File at {FileId} belongs to node {OtherNodeId}, not {NodeId} — duplicate FileId", fileId, placeholderInfo.FileIdentity.NodeId, node.NodeId);
                    return new RemoteFileResolution.StaleMark();
                }

                // A non-placeholder is rejected only when the mark came from the marked node. If
                // the node itself carries the mark, the file is returned with a null identity.
                if (placeholderInfo is null && node.LocalNodeInfo is null)
                {
                    _logger.LogWarning("Marked FileId {FileId} for node {NodeId} points to non-placeholder file, skipping", fileId, node.NodeId);
                    return new RemoteFileResolution.StaleMark();
                }

                var localFile = BuildLocalFileFromHandle(handle, fileId, ct);
                return new RemoteFileResolution.Found(localFile, placeholderInfo?.FileIdentity);
            }
            catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or IOException)
            {
                // Covers the file changing between the open and the reads; other exceptions,
                // including access denial, propagate.
                _logger.LogDebug(ex, "File `{FileId}` raced with concurrent change during remote entry, treating as gone", fileId);

                return new RemoteFileResolution.Gone();
            }
        }
    }

    /// <summary>
    /// Resolves the remote side for BuildSnapshotAsync. With an identity, it traces the node, finds
    /// its mark and walks ancestors. Without one but with local state, it looks the item up by name
    /// under its local parent. Permissions start as Write and stay that way when no journal id is
    /// found.
    /// </summary>
    private async Task<(Node? currentNode, Node? markedNode, Node[]? ancestors, Node[]? markedAncestors, Node? parentNode, Permissions permissions, bool isUnregisteredIdGone)> ResolveRemoteStateAsync(
        FileIdentityV4? identity,
        LocalFile? localState,
        JournalChange change,
        CancellationToken ct)
    {
        Node? currentNode = null;
        Node? markedNode = null;
        Node[]? ancestors = null;
        Node[]? markedAncestors = null;
        Node? parentNode = null;
        Permissions permissions = Permissions.Write;
        var isUnregisteredIdGone = false;

        if (identity is { } ident)
        {
            // TraceNode returns a deferred operation that is invoked here; its Resolution tells
            // why Node is null.
            var tracedNode = await _ralveRia.TraceNode(ident, ct).Operation.Invoke().ConfigureAwait(false);
            currentNode = tracedNode.Node;
            // NotFound is distinguished from other null results. The caller skips
            // only for this one.
            isUnregisteredIdGone = tracedNode.Resolution == TraceResolution.NotFound;

            // A failed trace still searches for a mark by identity, so a deleted node can keep its
            // marked counterpart.
            if (currentNode is null)
            {
                _logger.LogTrace("[SNAPSHOT] `{FileId}` TraceNode({Identity}) → {Resolution}",
                    change.FileId, ident, tracedNode.Resolution);
                markedNode = await _ralveRia.FindMarkedNode(ident).ConfigureAwait(false);
            }
            else
            {
                markedNode = await _ralveRia.FindMarkedNode(currentNode).ConfigureAwait(false);
            }

            if (currentNode is not null)
            {
                try
                {
                    // Unreachable ancestors count as a remote deletion. currentNode becomes null,
                    // so the permission lookup below is skipped and Write stays.
                    ancestors = await _ralveRia.GetNodeAncestors(currentNode).ConfigureAwait(false);
                }
                catch (UnreachableAncestorException)
                {
                    _logger.LogDebug("Unreachable ancestors for `{FileId}`, treating node as remotely gone", change.FileId);
                    currentNode = null;
                }
            }

            if (currentNode is not null)
            {
                // Marked ancestors gathered only when sequence diverges.
                if (markedNode is not null && SequenceDiffers(currentNode, markedNode))
                {
                    try
                    {
                        // If this walk fails, markedAncestors stays null and NonContentFlags skips
                        // the parent-move check.
                        markedAncestors = await _ralveRia.GetNodeMarkedAncestors(currentNode).ConfigureAwait(false);
                    }
                    catch (UnreachableAncestorException)
                    {
                        // Marked ancestors stay unknown.
                    }
                }

                // A mounted node's permissions come from its mounted root's journal.
                if (currentNode.MountedRoot is { } mountedRoot)
                {
                    permissions = await _permissionCache.GetPermissionsAsync(mountedRoot.JournalId).ConfigureAwait(false);
                }
                else
                {
                    permissions = await _permissionCache.GetPermissionsAsync(currentNode.Reference.JournalId).ConfigureAwait(false);
                }
            }
        }
        else if (localState is not null)
        {
            // Untracked item: with no identity, the remote side is found by name under the local
            // parent.
            var (untrackedNode, untrackedParent) = await ResolveUntrackedRemoteStateAsync(localState, change.ParentId, ct).ConfigureAwait(false);
            currentNode = untrackedNode;

            if (untrackedParent is not null && currentNode is not null)
            {
                // A two-entry list keeps BuildSnapshotAsync's ancestors[^2] pointing at the
                // parent.
                ancestors = [untrackedParent, currentNode];
            }
            else if (untrackedParent is not null)
            {
                // Parent only: it is returned as the override parent because there are no
                // ancestors to carry it.
                parentNode = untrackedParent;
            }

            // Takes the first non-null of: the current node's mounted root journal, the current
            // node's own journal, then the same two for the parent.
            var permissionJournalId = currentNode?.MountedRoot?.JournalId
                ?? currentNode?.Reference.JournalId
                ?? untrackedParent?.MountedRoot?.JournalId
                ?? untrackedParent?.Reference.JournalId;

            if (permissionJournalId is { } pjid)
            {
                permissions = await _permissionCache.GetPermissionsAsync(pjid).ConfigureAwait(false);

                // No permission hides the remote node and its ancestors from the snapshot; a
                // parent override, if any, is kept.
                if (permissions == Permissions.None)
                {
                    currentNode = null;
                    ancestors = null;
                }
            }
        }

        return (currentNode, markedNode, ancestors, markedAncestors, parentNode, permissions, isUnregisteredIdGone);
    }

    /// <summary>
    /// Resolves ralveria state for an untracked local item (no placeholder identity).
    /// Opens the parent handle to get its identity, queries ralveria for the named child.
    /// Returns (null, null) when the parent is not a placeholder or cannot be read; a remote
    /// lookup failure propagates.
    /// </summary>
    private async Task<(Node? currentNode, Node? parentNode)> ResolveUntrackedRemoteStateAsync(
        LocalFile localState,
        FileId parentFileId,
        CancellationToken ct)
    {
        Node? currentNode = null;
        Node? parentNode = null;

        try
        {
            using var parentHandle = _pathProvider.OpenHandle(
                parentFileId,
                DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete,
                backupSemantics: true,
                isAsync: false,
                throwOnError: true);

            var parentPlaceholder = _cfApi.GetBasicPlaceholderInfo(parentHandle);

            // The local parent must be a placeholder, because its identity names the remote folder
            // to search.
            if (parentPlaceholder is null)
            {
                return (null, null);
            }

            var fileName = Path.GetFileName(localState.Path);
            // The local directory flag selects the node type to match.
            var localTypeMatch = localState.IsDirectory ? NodeType.Folder : NodeType.File;

            // Canonical list-by-parent + filter on exact name + type. ralveria owns the
            // (parent, name, dirtype) uniqueness contract.
            var matches = await _ralveRia.FindNodesByName(parentPlaceholder.FileIdentity, fileName).ConfigureAwait(false);

            currentNode = SelectUntrackedRemoteCandidate(matches, localTypeMatch, fileName, parentPlaceholder.FileIdentity, _logger);

            if (currentNode is not null)
            {
                // This ancestor walk is not guarded. An UnreachableAncestorException passes the
                // catch below and reaches BuildFromLocalAsync, which returns RetryLater.
                var ancestors = await _ralveRia.GetNodeAncestors(currentNode).ConfigureAwait(false);
                parentNode = ancestors is { Length: >= 2 } ? ancestors[^2] : null;
            }
            else
            {
                // With no candidate, the parent is traced directly so the caller can still use it
                // as the override parent.
                var parentNodeResult = await _ralveRia.TraceNode(parentPlaceholder.FileIdentity, ct).Operation.Invoke().ConfigureAwait(false);
                parentNode = parentNodeResult.Node;
            }
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or IOException or UnauthorizedAccessException or InvalidPlaceholderMetadataException)
        {
            // Listed failures are logged, and whatever was resolved before them is returned.
            _logger.LogDebug(ex, "Failed to resolve untracked remote state for `{Path}`", localState.Path);
        }

        return (currentNode, parentNode);
    }

    /// <summary>
    /// Picks the unique adoption target from a name+parent+type matches array. Filter on exact
    /// <paramref name="localType"/> to honor the ralveria uniqueness contract — type-disagreeing
    /// siblings drop silently.
    /// </summary>
    /// <returns>
    /// The single type-matched candidate, or <c>null</c> on 0 or 2+ (multi-match is the rare
    /// hardlink-alias scenario — caller falls through to fresh-upload).
    /// </returns>
    internal static Node? SelectUntrackedRemoteCandidate(
        Node[] matches,
        NodeType localType,
        string fileName,
        FileIdentityV4 parentIdentity,
        ILogger logger)
    {
        // Exact-type filter — ralveria's (parent, name, dirtype) uniqueness contract
        // means a folder and a file at the same name can both exist as siblings; the cross-type
        // sibling must NOT pick up an adoption hit.
        var typeMatched = matches.Where(n => n.NodeType == localType).ToArray();

        if (typeMatched.Length == 1)
        {
            return typeMatched[0];
        }

        // Example: candidates [unmarked file, marked file, folder] with localType File give two
        // type matches, one of them marked, so the marked file is returned.
        if (typeMatched.Length > 1)
        {
            // Rare: hardlink aliases at the same parent. Prefer marked candidates as a
            // tiebreaker — the marked candidate at least signals "this name path has prior
            // physical state" vs "anonymous fresh node". Both-marked or both-unmarked → no clean target.
            var markedMatched = typeMatched.Where(static n => n.LocalNodeInfo is not null).ToArray();

            if (markedMatched.Length == 1)
            {
                return markedMatched[0];
            }

            logger.LogDebug(
                "ResolveUntrackedRemoteState: `{Name}` under parent {ParentJournalId}/{ParentNodeId} — {Total} candidate(s), {TypeMatched} type-matched, {Marked} marked; no unique adoption target — uploading as fresh node",
                fileName, parentIdentity.JournalId, parentIdentity.NodeId, matches.Length, typeMatched.Length, markedMatched.Length);
        }

        // Zero type matches also end here.
        return null;
    }
}
