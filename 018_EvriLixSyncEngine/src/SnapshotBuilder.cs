/*
 * Builds a reconciliation snapshot for one item, entered from a local journal change
 * (BuildFromLocalAsync), from a remote node (BuildFromRemoteAsync) or from a caller-owned handle
 * for migration. Each entry resolves the local side first by opening the item by FileId and
 * reading its path, attributes and placeholder identity. It then resolves the remote side through
 * _ralveRia: tracing the identity, finding the marked node, walking ancestors and resolving
 * journal permissions. Collision detection runs between those two steps. ComposeAsync merges
 * everything, computing the remote change flags up front and wrapping costlier checks in Lazy
 * probes that run only when read. Transient failures become RetryLater, and no mutable state is
 * kept between calls.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;

using EvriLix.Encryption;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed class SnapshotBuilder : ISnapshotBuilder
{
	// Zero access: the handle only queries metadata and attributes.
	private const DesiredAccess MetadataOnlyAccess = default;

	/// <summary>
	/// Source of the node facts: tracing by identity, marked-node lookup, current and marked
	/// ancestor walks, name lookups under a parent and content hashes.
	/// </summary>
	private readonly IRalveRiaJournalNodeOperations _ralveRia;
	/// <summary>
	/// Reads placeholder info from an open handle; an identity it cannot accept surfaces as
	/// InvalidPlaceholderMetadataException, which each caller catches as its own case.
	/// </summary>
	private readonly ICloudFilterApiV4 _cfApi;
	/// <summary>
	/// Used only to read the parent folder's identity from a FileId when the change brings no
	/// parent identity hint.
	/// </summary>
	private readonly IMarkedNodeLookup _markedNodeLookup;
	private readonly ISyncRootPathProvider _pathProvider;
	private readonly IFileOperationWrapper _fileOps;
	/// <summary>
	/// Per-journal permissions; a null answer makes ResolveAccessAsync report Unavailable, which
	/// both entry points turn into a quiet retry.
	/// </summary>
	private readonly IJournalPermissionCache _permissionCache;
	/// <summary>
	/// Supplies the root and shared root journal ids used for root roles, the ACL exemption and
	/// IsInSharedRootJournal.
	/// </summary>
	private readonly IRalveRiaJournalInfo _journalInfo;
	/// <summary>
	/// Awaited only inside the destination collision probe, right before its name lookup.
	/// </summary>
	private readonly ISyncBarrier _syncBarrier;
	/// <summary>
	/// Reads denied rights for a path; called only from the lazy probe built in
	/// CreateDeniedRightsProbe.
	/// </summary>
	private readonly IViewOnlyAcl _viewOnlyAcl;
	private readonly ILogger<SnapshotBuilder> _logger;

	/// <summary>
	/// Looks for another local item competing for the node's place, in two cases. In the shadow
	/// case the node's mark names a different FileId than the local item. In the unlinked case the
	/// node has no mark while the local item sits exactly at the node's remote path. Any other
	/// combination, or a missing side, gives null. The collider is reopened by FileId, so its
	/// current path can be checked against the sync root and the excluded names before
	/// BuildCollisionInfoAsync classifies it.
	/// </summary>
	private async Task<CollisionInfo?> DetectCollisionAsync(LocalFile? localState, Node? currentNode, bool localAtRemotePath, CancellationToken ct)
	{
		if (localState is null || currentNode is null)
			return null;

		FileId colliderFileId;
		Guid? descendantNodeId;

		if (currentNode.LocalNodeInfo?.FileId is { } markedFileId && markedFileId != localState.FileId)
		{
			_logger.LogTrace("[COLLISION] shadow case — local `{Local}` vs marked `{Marked}` on node `{NodeId}`", localState.FileId, markedFileId, currentNode.NodeId);
			colliderFileId = markedFileId;
			// No node is excluded for a shadow collider, so BuildCollisionInfoAsync can never
			// report a self match for it.
			descendantNodeId = null;
		}
		else if (currentNode.LocalNodeInfo is null && localAtRemotePath)
		{
			// The local item owns the Remote path but the node has no mark.
			_logger.LogTrace("[COLLISION] unlinked-local case — `{Local}` at remote path, node `{NodeId}` has no mark", localState.FileId, currentNode.NodeId);
			colliderFileId = localState.FileId;
			// Excluding the current node means that if the local item's own identity names this
			// node, it is reported as a self match rather than a live foreign identity.
			descendantNodeId = currentNode.NodeId;
		}
		else
			return null;

		try
		{
			// Zero access plus read, write and delete sharing lets this metadata probe coexist
			// with other open handles of the item.
			using var colliderHandle = _pathProvider.OpenHandle(
				colliderFileId,
				MetadataOnlyAccess,
				System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete,
				backupSemantics: true, // can open directories too
				reparsePoint: false,  // keep symlink as is
				true,
				followRename: true);

			var colliderPath = _fileOps.GetFilePathByHandle(colliderHandle);

			// A FileId can resolve to an item that now lives outside the sync root; such an item
			// is not treated as a collider.
			if (!FileSystemHelper.IsUnderRoot(colliderPath, _pathProvider.GetRootPath()))
			{
				_logger.LogTrace("[COLLISION] `{FileId}` collider path `{Path}` outside sync root — ignored", colliderFileId, colliderPath);
				return null;
			}

			if (NamePatterns.IsExcludedName(colliderPath.Name))
			{
				_logger.LogTrace("[COLLISION] `{FileId}` collider name `{Name}` excluded — ignored", colliderFileId, colliderPath.Name);
				return null;
			}

			// The source type is the local item's, so ColliderSameType compares the local item
			// against the collider.
			return await BuildCollisionInfoAsync(
				colliderHandle,
				colliderFileId,
				localState.IsDirectory,
				descendantNodeId,
				ct)
				.ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or System.IO.IOException or UnauthorizedAccessException)
		{
			// Common race: collider disappeared between probe and open, or got renamed.
			// Next reconciliation tick will pick up the new state.
			return null;
		}
	}

	/// <summary>
	/// Path-based counterpart used when no local item was found by mark. Whatever valid item sits
	/// at the node's expected path, built from its ancestors, is the collider. The node itself is
	/// excluded, so a placeholder already bound to it comes back as a self match. A missing item
	/// yields null.
	/// </summary>
	private async Task<CollisionInfo?> DetectCollisionByPathAsync(Node node, Node[] ancestors, CancellationToken ct)
	{
		var placeholderPath = _pathProvider.FromAncestors(ancestors);

		if (!_fileOps.ValidItemExists(placeholderPath))
		{
			return null;
		}

		try
		{
			// The item can vanish between ValidItemExists and here; the catch below turns that
			// race into null.
			var colliderFileId = _fileOps.GetFileId(placeholderPath);

			_logger.LogTrace("[COLLISION] path-based — collider `{FileId}` at `{Path}` for node `{NodeId}`", colliderFileId, placeholderPath, node.NodeId);

			using var colliderHandle = _pathProvider.OpenHandle(
				colliderFileId,
				MetadataOnlyAccess,
				System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete,
				backupSemantics: true, // can open directories too
				reparsePoint: false,  // keep symlink as is
				true,
				followRename: true	  // follow when eject/renamed with another file
				);

			// With no local item to compare, the node's own type is the source type.
			return await BuildCollisionInfoAsync(
				colliderHandle,
				colliderFileId,
				node.NodeType == NodeType.Directory,
				node.NodeId,
				ct)
				.ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is FileNotFoundException or System.IO.IOException or UnauthorizedAccessException)
		{
			// Common race: collider disappeared between probe and open, or got renamed.
			// Next reconciliation tick will pick up the new state.
			_logger.LogDebug(ex, "Collider disappeared during resolution for `{NodeName}`", node.Name);

			return null;
		}
	}

	/// <summary>
	/// Shared collider classification used by the marked-file, unlinked-local and path-based
	/// collision detection — one definition of what a collider is and when it is alive,
	/// so the cases cannot drift apart.
	/// </summary>
	private async Task<CollisionInfo> BuildCollisionInfoAsync(
		SafeHandle colliderHandle,
		FileId colliderFileId,
		bool isSourceDirectory,
		Guid? excludeNodeId,
		CancellationToken ct)
	{
		// Stays default when the collider is not a placeholder; invalidIdentity records a
		// placeholder whose identity could not be read.
		var basicPlaceholder = default(BasicPlaceholderInfo<FileIdentityV4>);
		var invalidIdentity = false;
		try
		{
			basicPlaceholder = _cfApi.GetBasicPlaceholderInfo(colliderHandle);
		}
		catch (InvalidPlaceholderMetadataException ex)
		{
			// An identity of the wrong length still marks the collider as a placeholder.
			_logger.LogWarning(ex, "[COLLISION] `{FileId}` holds an identity of the wrong length", colliderFileId);
			invalidIdentity = true;
		}

		// Example: a readable identity makes this true through the first operand; a wrong-length
		// identity leaves basicPlaceholder at default but sets invalidIdentity, so it is still
		// true; a plain file gives false.
		var isColliderPlaceholder = basicPlaceholder is not null || invalidIdentity;
		// The == true comparison turns the no-placeholder null into false.
		var colliderBindsNoNode = basicPlaceholder?.FileIdentity.BindsNoNode == true;
		var identityAlive = false;
		var isSelfMatch = false;

		// Tracing is skipped when there is no readable identity or it binds no node, leaving
		// identityAlive and isSelfMatch false.
		if (basicPlaceholder is not null && !colliderBindsNoNode)
		{
			// The collider's identity is alive when it still traces to a node other than the excluded one.
			var colliderNode = (
				await _ralveRia.TraceNode(basicPlaceholder.FileIdentity, ct).Operation.Invoke().ConfigureAwait(false)
			).Node;

			// A self match only needs the identity's node id to equal the excluded node, whatever
			// tracing returns.
			isSelfMatch = excludeNodeId is { } exclude && basicPlaceholder.FileIdentity.NodeId == exclude;
			// Example with excluded node N: an identity naming N that traces to N is a self match
			// but not alive; one tracing to M is alive; one tracing to nothing is not alive.
			identityAlive = colliderNode is not null
				&& (excludeNodeId is null || colliderNode.NodeId != excludeNodeId);
		}

		var colliderInfo = _fileOps.GetHandleInfo(colliderHandle);
		// Example: a local directory against a collider that is a file gives false.
		var sameType = isSourceDirectory == colliderInfo.Attributes.HasFlag(FileAttributesEx.Directory);

		_logger.LogTrace("[COLLISION] `{FileId}` classified: placeholder={Placeholder} aliveIdentity={Alive} bindsNoNode={NoNode} sameType={SameType} selfMatch={Self}",
			colliderFileId, isColliderPlaceholder, identityAlive, colliderBindsNoNode, sameType, isSelfMatch);

		// An offline collider gets no hash probe. Any other collider gets one that reopens and
		// hashes the file only when asked.
		return new CollisionInfo
		{
			ColliderFileId = colliderFileId,
			ColliderIsPlaceholder = isColliderPlaceholder,
			ColliderBindsNoNode = colliderBindsNoNode,
			ColliderIdentityAlive = identityAlive,
			ColliderSameType = sameType,
			ColliderContentHash = colliderInfo.Attributes.HasFlag(FileAttributesEx.Offline)
				? null
				: new HashProbe(CreateLocalHashProvider(colliderFileId)),
			IsSelfMatch = isSelfMatch
		};
	}

	public SnapshotBuilder(
		IRalveRiaJournalNodeOperations ralveRia,
		ICloudFilterApiV4 cfApi,
		IMarkedNodeLookup markedNodeLookup,
		ISyncRootPathProvider pathProvider,
		IFileOperationWrapper fileOps,
		IJournalPermissionCache permissionCache,
		IRalveRiaJournalInfo journalInfo,
		ISyncBarrier syncBarrier,
		IViewOnlyAcl viewOnlyAcl,
		ILogger<SnapshotBuilder> logger)
	{
		_viewOnlyAcl = viewOnlyAcl;
		_ralveRia = ralveRia;
		_cfApi = cfApi;
		_markedNodeLookup = markedNodeLookup;
		_pathProvider = pathProvider;
		_fileOps = fileOps;
		_permissionCache = permissionCache;
		_journalInfo = journalInfo;
		_syncBarrier = syncBarrier;
		_logger = logger;
	}

	/// <summary>
	/// Entry for a local journal change, which maps each local outcome to a snapshot result. Locked
	/// becomes RetryLater. Gone builds a snapshot with no local state and no identity, which
	/// resolves to empty remote facts. Found builds the full snapshot. CorruptIdentity is passed on
	/// with the change's parent id. The using declaration keeps the drive handle open until the
	/// whole build has finished.
	/// </summary>
	public async Task<SnapshotResult> BuildFromLocalAsync(JournalChange change, CancellationToken ct)
	{
		using var driveHandle = _pathProvider.GetSyncRootDriveHandle();

		var result = ResolveLocalFile(driveHandle, change);

		switch (result)
		{
			case LocalFileResult.Locked locked:
				_logger.LogTrace("[SNAPSHOT] local `{FileId}` locked, retry — {Reason}", change.FileId, locked.Reason);
				return new SnapshotResult.RetryLater(locked.Reason);

			case LocalFileResult.Gone:
				_logger.LogTrace("[SNAPSHOT] local `{FileId}` gone — building remote-only snapshot", change.FileId);
				return await BuildSnapshotAsync(null, null, change, ct).ConfigureAwait(false);

			case LocalFileResult.Found found:
				return await BuildSnapshotAsync(found.State, found.Identity, change, ct).ConfigureAwait(false);

			case LocalFileResult.CorruptIdentity corrupt:
				_logger.LogTrace("[SNAPSHOT] local `{FileId}` corrupt identity at `{Path}` dehydrated={Dehydrated}",
					change.FileId, corrupt.Path, corrupt.IsDehydrated);

				return new SnapshotResult.CorruptIdentity(
					corrupt.FileId,
					change.ParentId,
					corrupt.Path,
					corrupt.IsDehydrated,
					corrupt.Exception);

			default:
				// Reached only by a LocalFileResult subtype that none of the cases above matches.
				throw new InvalidOperationException($"Unexpected LocalFileResult: {result.GetType().Name}");
		}
	}

	/// <summary>
	/// <para>
	/// Snapshot for the migration engine: builds from an already-open handle owned by the
	/// caller, so migration I/O is decoupled from the reconcile-side file resolution and
	/// its for-migration invariants cannot leak into the reconcile path. Per-FileId routing
	/// in <see cref="BuildFromLocalAsync"/> stays unmodified.
	/// </para>
	/// </summary>
	internal async Task<ReconciliationSnapshot> BuildForMigrationAsync(
		SafeHandle handle,
		FileId fileId,
		FileIdentityV4 identity,
		CancellationToken ct)
	{
		// Reads straight from the caller's handle, without the root check or failure mapping of
		// ResolveLocalFile, so read errors propagate; the handle is not disposed here.
		var localState = ReadLocalFile(handle, fileId);

		// InSync forced to true makes ComputeViewerContentDivergedAsync return false, and the null
		// ContentHash offers no local hashing for this snapshot.
		localState = localState with
		{
			InSync = true,
			ContentHash = null
		};

		// Migration passes have no live trigger change yet; a synthetic empty-mask change is used.
		var trigger = new JournalChange
		{
			FileId = fileId,
			ParentId = default,
			Changes = 0,
			RawReason = 0,
			Attributes = 0,
			Timestamp = DateTime.UtcNow
		};

		// Because identity is non-null, ResolveRemoteStateAsync always takes the tracked route, so
		// the synthetic change's default ParentId is never used to open a parent. A traced replica
		// or unavailable permissions produce Skip or RetryLater, which the check below turns into
		// an exception.
		var result = await BuildSnapshotAsync(localState, identity, trigger, ct).ConfigureAwait(false);

		if (result is not SnapshotResult.Ready ready)
			throw new InvalidOperationException($"BuildForMigrationAsync expected Ready snapshot, got {result.GetType().Name}");

		// Example: a local file in folder A with a remote node named y gets A combined with the
		// replica name LocalName.ForNewReplica builds from y and its type. Without a node or a
		// parent path, the snapshot's own path is kept.
		var snap = ready.Snapshot;

		// With a remote node, the Remote path is the replica name next to the local file.
		return snap.Remote.CurrentNode is Node node && localState.Path.Parent is { } parent
			? snap with { ResolvedRemotePath = parent.Combine(LocalName.ForNewReplica(node.Name, node.NodeType)) }
			: snap;
	}

	/// <summary>
	/// Merges local facts, remote facts, access and collision into one snapshot. Only the remote
	/// change type and the viewer divergence are awaited here, and both may await hash probes. The
	/// remaining checks are stored as Lazy probes, so their I/O runs only if the decision engine
	/// reads them.
	/// </summary>
	private async Task<ReconciliationSnapshot> ComposeAsync(SnapshotParts parts)
	{
		// With the ancestor chain unreachable, the change is reported as None instead of being
		// classified.
		var change = parts.Remote.AncestorResolution == AncestorResolution.Unreachable
			? RemoteChangeType.None
			: await ComputeRemoteChangeTypeAsync(parts.Remote, parts.Identity).ConfigureAwait(false);

		var viewerContentDiverged = await ComputeViewerContentDivergedAsync(
			parts.Local,
			parts.Access,
			parts.Remote.CurrentContentHash).ConfigureAwait(false);

		var snapshot = new ReconciliationSnapshot
		{
			Local = parts.Local,
			Remote = parts.Remote,
			Access = parts.Access,
			RemoteChangeTypeRaw = change,
			Collision = parts.Collision
		};

		// Always false when there is no local item.
		snapshot.IsInSyncRoot = parts.Local is not null && _pathProvider.IsInRoot(parts.Local.Path);
		// Example: a parent node with no mounted root whose journal id equals the shared root
		// journal id gives true; a mounted parent or no parent gives false.
		snapshot.IsInSharedRootJournal = parts.Remote.ParentNode is { MountedRoot: null } parentNode && parentNode.Reference.JournalId == _journalInfo.SharedRootJournalId;

		// Evaluated lazily, so the decision engine only pays the live attribute
		// probe when a freshly pulled file may have to yield to a live marked file.
		snapshot.HasDifferentLiveMarkedFile = CreateHasDifferentLiveMarkedFileProbe(parts.Local, parts.Remote.MarkedNode);

		// Also lazy: the name lookup under the destination parent runs only when consumed.
		snapshot.DestinationCollision = CreateDestinationCollisionProbe(parts.Local, parts.Remote.CurrentNode);
		snapshot.ResolvedRemotePath = parts.ResolvedRemotePath;
		// Copied unconditionally, independent of where the item sits.
		snapshot.SharedRootJournalIdHint = _journalInfo.SharedRootJournalId;
		snapshot.RootNodeRole = ResolveRootNodeRole(parts);

		// Computed above before the snapshot was created, unlike the probes around it.
		snapshot.ViewerContentDiverged = viewerContentDiverged;
		// Lazy: the ACL read is only done when the denied rights are consumed.
		snapshot.CurrentDeniedRights = CreateDeniedRightsProbe(parts.Local, parts.Access);

		// Snapshots built from a remote node set no Trigger in their parts, so this is default for
		// them.
		snapshot.Trigger = parts.Trigger;

		return snapshot;
	}

	/// <summary>
	/// <para>
	/// Lazy probe of the local item's denied rights. On an absent item or without resolved
	/// access the probe yields nothing; the ralveria own-root journal ids are exempt.
	/// </para>
	/// </summary>
	private Lazy<FileSystemRights?> CreateDeniedRightsProbe(LocalFile? localState, JournalAccess? access)
	{
		// Without a local item or resolved access there is nothing to read, so the probe returns
		// null.
		if (localState is null || access is not { } grants)
			return new(static () => null);

		// Files under the ralveria own roots are exempt, so their ACL is never read.
		if (grants.JournalId == _journalInfo.RootJournalId || grants.JournalId == _journalInfo.SharedRootJournalId)
			return new(static () => null);

		// The lambda captures localState, so a later read uses the path and type known when the
		// snapshot was built.
		return new(() => _viewOnlyAcl.ReadDeniedRights(localState.Path, localState.IsDirectory));
	}

	/// <summary>
	/// <para>
	/// Root positional roles. The identity, or else a root node that identifies itself,
	/// names the root journal; the local path then tells an expected root from a displaced one.
	/// </para>
	/// </summary>
	private RootNodeRole ResolveRootNodeRole(SnapshotParts parts)
		=> ResolveRootNodeRole(parts.Remote.CurrentNode, parts.Remote.MarkedNode, parts.Identity, parts.Local?.Path, RootJournals.From(_journalInfo, _pathProvider));

	/// <summary>
	/// Pairs the journal ids of the two roots with the fixed local folder each is expected at;
	/// built fresh on each call from the journal info and the current sync root path.
	/// </summary>
	internal readonly record struct RootJournals
	{
		public required Guid MyFilesJournalId { get; init; }
		public required LocalPath MyFilesPath { get; init; }
		public required Guid SharedWithMeJournalId { get; init; }
		public required LocalPath SharedWithMePath { get; init; }

		public static RootJournals From(IRalveRiaJournalInfo journalInfo, ISyncRootPathProvider pathProvider)
		{
			var syncRootPath = pathProvider.GetRootPath();
			return new()
			{
				MyFilesJournalId = journalInfo.RootJournalId,
				MyFilesPath = syncRootPath.Combine("My Files"),
				SharedWithMeJournalId = journalInfo.SharedRootJournalId,
				SharedWithMePath = syncRootPath.Combine("Shared with me (Coming soon)")
			};
		}
	}

	/// <summary>
	/// The root journal id comes from the first qualifying source: the identity, then the current
	/// node, then the marked node. A source qualifies only when it has no mount, its node id equals
	/// its journal id and that journal is one of the two roots. No qualifying source gives None. A
	/// qualifying root with no local path is taken as Expected.
	/// </summary>
	internal static RootNodeRole ResolveRootNodeRole(Node? currentNode, Node? markedNode, FileIdentityV4? identity, LocalPath? localPath, RootJournals roots)
	{
		// ralveria roots: the identity, or a root node that identifies itself. A mount key
		// on the identity or the node disqualifies it.
		var selfJournalId = FromIdentity(identity) ?? FromNode(currentNode) ?? FromNode(markedNode);

		if (selfJournalId is not { } rootId)
			return RootNodeRole.None;

		if (localPath is not { } path)
			return RootNodeRole.Expected;

		// AsRootJournal guarantees rootId is one of the two root ids, so anything other than
		// MyFiles falls to SharedWithMe. Example: rootId equal to MyFilesJournalId at the root's
		// My Files folder gives Expected; the same root found in another folder gives Displaced.
		var expected = rootId == roots.MyFilesJournalId ? roots.MyFilesPath : roots.SharedWithMePath;

		return path == expected ? RootNodeRole.Expected : RootNodeRole.Displaced;

		Guid? FromIdentity(FileIdentityV4? id)
			=> id is { } rootIdentity && rootIdentity.MountedRootJournalId == Guid.Empty && rootIdentity.NodeId == rootIdentity.JournalId
				? AsRootJournal(rootIdentity.JournalId)
				: null;

		Guid? FromNode(Node? node)
			=> node is { MountedRoot: null } rootNode && rootNode.NodeId == rootNode.Reference.JournalId
				? AsRootJournal(rootNode.Reference.JournalId)
				: null;

		Guid? AsRootJournal(Guid journalId)
			=> journalId == roots.MyFilesJournalId || journalId == roots.SharedWithMeJournalId
				? journalId
				: null;
	}

	/// <summary>
	/// Shared build for local-triggered and migration snapshots. It resolves the remote side,
	/// applies the two early exits, checks whether the local item already sits at the node's remote
	/// path and runs collision detection before composing.
	/// </summary>
	private async Task<SnapshotResult> BuildSnapshotAsync(
		LocalFile? localState,
		FileIdentityV4? identity,
		JournalChange change,
		CancellationToken ct)
	{
		var (remote, resolvedRemotePath, access, isTracedReplica) = await ResolveRemoteStateAsync(identity, localState, change, ct).ConfigureAwait(false);

		// A traced identity that ralveria no longer holds: reconciling it could delete the user's data.
		if (isTracedReplica && localState is not null)
		{
			_logger.LogTrace("[SNAPSHOT] `{FileId}` traced identity not in ralveria — skipping reconcile", change.FileId);
			return new SnapshotResult.Skip("traced identity not in ralveria");
		}

		// Unavailable permissions end the build before any collision I/O is done.
		if (access is AccessResolution.Unavailable unavailable)
		{
			// ReconciliationSnapshot has no Outcome channel today; quiet retry on next tick
			_logger.LogDebug("[SNAPSHOT] `{FileId}` permissions unavailable for journal {JournalId}", change.FileId, unavailable.JournalId);
			return new SnapshotResult.RetryLater($"permissions unavailable for journal {unavailable.JournalId}");
		}

		// Only a Resolved result carries access; NotApplicable leaves journalAccess null.
		var journalAccess = (access as AccessResolution.Resolved)?.Access;

		// Example: a local path equal to the resolved remote path gives true. An unknown (null)
		// remote path gives false, which also keeps DetectCollisionAsync's unlinked-local case
		// from firing.
		var localAtRemotePath = localState is not null
			&& resolvedRemotePath is { } resolvedPath
			&& localState.Path == resolvedPath;

		// The divergence is only logged; the snapshot carries both paths for later stages.
		if (localState is not null && remote.CurrentNode is not null && !localAtRemotePath && resolvedRemotePath is not null)
		{
			_logger.LogTrace(
				"[SNAPSHOT] `{FileId}` path diverged: local=`{Local}` remote=`{Remote}`",
				change.FileId, localState.Path, resolvedRemotePath);
		}

		// An unreachable ancestor leaves the node's position unknown, so no collision is detected.
		var collision = remote.AncestorResolution == AncestorResolution.Unreachable
			? null
			: await DetectCollisionAsync(localState, remote.CurrentNode, localAtRemotePath, ct).ConfigureAwait(false);

		return new SnapshotResult.Ready(await ComposeAsync(new()
		{
			Local = localState,
			Identity = identity,
			Remote = remote,
			Access = journalAccess,
			Collision = collision,
			ResolvedRemotePath = resolvedRemotePath,
			Trigger = change,
		}).ConfigureAwait(false));
	}

	/// <summary>
	/// <para>
	/// For a view-only journal, tells whether a modified (not in sync) local file's bytes
	/// diverge from the remote content. An unknown remote hash or an unreadable file counts
	/// as diverged.
	/// </para>
	/// </summary>
	private static async ValueTask<bool> ComputeViewerContentDivergedAsync(
		LocalFile? localState,
		JournalAccess? access,
		Lazy<Task<ContentHash?>> currentHashProbe)
	{
		// Only view-comment-download access on a modified local file qualifies. Any other
		// permission, a directory, an in-sync file or a missing local item returns false.
		if (access is not { Permissions: Permissions.ViewCommentDownload }
			|| localState is not { InSync: false, IsDirectory: false })
			return false;

		// Offline files and migration snapshots have no local hash probe, so no comparison is
		// possible and false is returned instead of the diverged default.
		if (localState.ContentHash is null)
			return false;

		try
		{
			// Awaiting the Lazy starts the remote hash fetch on first use; the same task is reused
			// when ContentComparedFlagsAsync reads this probe.
			var remoteHash = await currentHashProbe.Value.ConfigureAwait(false);

			if (remoteHash is null)
				return true;

			// The local side is hashed with the remote hash's algorithm, which reopens and reads
			// the file; a null local result counts as diverged.
			var localHash = localState.ContentHash.Get(remoteHash.HashType);

			return localHash is null || !localHash.Equals(remoteHash);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			// A file that cannot be read for hashing is treated as diverged.
			return true;
		}
	}

	/// <summary>
	/// <para>
	/// Does the marked node already have its mark on a different, live file? Absence of
	/// either side reads as no.
	/// </para>
	/// </summary>
	private Lazy<bool> CreateHasDifferentLiveMarkedFileProbe(LocalFile? localState, Node? markedNode)
	{
		// Example: local FileId 7 against a mark on FileId 7 gives false with no I/O; a mark on
		// FileId 9 makes the probe open 9 when read.
		if (localState is not { } state || markedNode?.LocalNodeInfo is not { } markedLocalInfo || state.FileId == markedLocalInfo.FileId)
			return new(static () => false);

		return new(() =>
		{
			using var markedHandle = _pathProvider.OpenHandle(
				markedLocalInfo.FileId,
				MetadataOnlyAccess,
				System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete,
				backupSemantics: true, // a directory may be the marked file
				reparsePoint: false,
				false,
				followRename: false);

			// The marked file is live when the zero-access open produced a valid handle; the
			// handle is closed right away.
			return !markedHandle.IsInvalid;
		});
	}

	/// <summary>
	/// <para>
	/// Lazy probe for a node already occupying the local file's name under its parent,
	/// other than the file's own node.
	/// </para>
	/// </summary>
	private Lazy<Task<DestinationCollisionInfo?>> CreateDestinationCollisionProbe(LocalFile? localState, Node? currentNode)
	{
		// Without a parent identity there is no parent to search under, so the probe yields null.
		if (localState?.ParentIdentity is not { } parentIdentity)
			return new(static () => Task.FromResult<DestinationCollisionInfo?>(null));

		var destName = localState.Path.Name;
		var currentNodeId = currentNode?.NodeId; // self-identity never shadows
		return new(async () =>
		{
			// Awaited once, on the probe's first read, before the name lookup.
			await _syncBarrier.CheckAsync(SyncBarrierPoint.DestinationShadowProbe).ConfigureAwait(false);
			var matches = await _ralveRia.FindNodesByName(parentIdentity, destName).ConfigureAwait(false);

			if (matches.Length == 0)
				return null;

			// Passing the local FileId also skips a node whose mark is on this very file.
			var blocker = FirstBlockerFile(matches, currentNodeId, localState.FileId);

			if (blocker is null)
				return null;

			// Runs a synchronous open of the blocker's marked file inside the async probe.
			var markedFileMissing = IsMarkedFileMissing(blocker);

			return new DestinationCollisionInfo { Node = blocker, MarkedFileMissing = markedFileMissing };
		});
	}

	/// <summary>
	/// <para>
	/// First candidate that is neither the current node nor marked on the file itself.
	/// </para>
	/// </summary>
	internal static Node? FirstBlockerFile(Node[] matches, Guid? currentNodeId, FileId? selfFileId)
	{
		// Example: matches [N1 (current node), N2 (marked on this FileId), N3] returns N3; if only
		// N1 and N2 match, the result is null.
		foreach (var blocker in matches)
		{
			if (currentNodeId is { } self && blocker.NodeId == self)
				continue;

			if (selfFileId is { } selfLocal && blocker.LocalNodeInfo?.FileId == selfLocal)
				continue;

			return blocker;
		}

		return null;
	}

	/// <summary>
	/// <para>
	/// True when the blocker carries a mark whose file can no longer be opened.
	/// </para>
	/// </summary>
	private bool IsMarkedFileMissing(Node blockerFile)
	{
		// A blocker without a mark has no file that could be missing.
		if (blockerFile.LocalNodeInfo is not { } local)
			return false;

		using var markedHandle = _pathProvider.OpenHandle(
			local.FileId,
			MetadataOnlyAccess,
			System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete,
			backupSemantics: true, // a directory may be the blocker
			reparsePoint: false,
			false,
			followRename: false);

		// Missing means the open by the marked FileId came back invalid.
		return markedHandle.IsInvalid;
	}

	/// <summary>
	/// Opens the changed FileId relative to the drive handle with zero access, then reads path,
	/// attributes and placeholder info. Not-found errors mean Gone, and other I/O or access errors
	/// mean Locked, so the change is retried. A path outside the root also counts as Gone, and an
	/// unreadable identity becomes CorruptIdentity. Any other failure while reading is logged and
	/// reported as Locked rather than thrown.
	/// </summary>
	private LocalFileResult ResolveLocalFile(SafeHandleReference driveHandle, JournalChange change)
	{
		SafeHandle? handle;
		try
		{
			handle = _fileOps.OpenHandle(
				driveHandle,
				change.FileId,
				MetadataOnlyAccess,
				System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete,
				backupSemantics: false);
		}
		catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
		{
			return new LocalFileResult.Gone();
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			_logger.LogDebug(ex, "File `{FileId}` locked/inaccessible, will retry", change.FileId);
			// HResult is printed as eight uppercase hex digits, so an HResult of 255 appears as
			// hr=0x000000FF.
			return new LocalFileResult.Locked($"File {change.FileId} locked: {ex.GetType().Name} (hr=0x{ex.HResult:X8})");
		}

		try
		{
			var path = _fileOps.GetFilePathByHandle(handle);

			if (!FileSystemHelper.IsUnderRoot(path, _pathProvider.GetRootPath()))
			{
				_logger.LogDebug("File `{FileId}` resolved to `{Path}` outside sync root, skipping", change.FileId, path);
				return new LocalFileResult.Gone();
			}

			// Attributes are read before the placeholder info, so CorruptIdentity can still report
			// whether the item is offline.
			var info = _fileOps.GetHandleInfo(handle);

			StandardPlaceholderInfo<FileIdentityV4>? placeholderInfo;
			try
			{
				placeholderInfo = _cfApi.GetStandardPlaceholderInfo(handle);
			}
			catch (InvalidPlaceholderMetadataException ex)
			{
				return new LocalFileResult.CorruptIdentity(
					change.FileId,
					path,
					info.Attributes.HasFlag(FileAttributesEx.Offline),
					ex);
			}

			// The change's ParentId and ParentIdentityHint take precedence over the parent
			// reported by the handle's USN record.
			var localState = CreateLocalFileRecord(
					handle,
					change.FileId,
					path,
					info,
					placeholderInfo,
					overrideParentFileId: change.ParentId,
					parentIdentityHint: change.ParentIdentityHint
				);

			return new LocalFileResult.Found(localState, localState.Identity);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to read local state for `{FileId}`, will retry", change.FileId);
			return new LocalFileResult.Locked($"File {change.FileId} unreadable: {ex.GetType().Name} (hr=0x{ex.HResult:X8})");
		}
		finally
		{
			// Runs on every path after a successful open, including the early Gone and
			// CorruptIdentity returns.
			handle.Dispose();
		}
	}

	/// <summary>
	/// Builds the LocalFile from data already read plus the handle's USN record. The parent
	/// identity is the hint if given, else the identity read for overrideParentFileId, else the one
	/// read for the USN record's parent FileId. InSync is false for a non-placeholder, and Identity
	/// is kept only when it binds a node. Example: NumberOfLinks 2 sets HasHardLinks, and 1 does
	/// not.
	/// </summary>
	private LocalFile CreateLocalFileRecord(SafeHandle handle, FileId fileId, LocalPath path, FileHandleInfo info, StandardPlaceholderInfo<FileIdentityV4>? placeholderInfo, FileId? overrideParentFileId, FileIdentityV4? parentIdentityHint)
	{
		var usnRecord = _fileOps.GetUsn(handle);

		var parentIdentity = parentIdentityHint ?? _markedNodeLookup.ReadIdentity(overrideParentFileId ?? usnRecord.ParentFileId);

		var localState = new LocalFile
		{
			FileId = fileId,
			Path = path,
			Entry = info.ToFileSystemEntry(),
			IsPlaceholder = placeholderInfo is not null,
			InSync = placeholderInfo?.InSyncState == FileInSyncState.InSync,
			HasHardLinks = info.NumberOfLinks > 1,
			Usn = usnRecord.Usn,
			ContentHash = info.Attributes.HasFlag(FileAttributesEx.Offline) ? null : new HashProbe(CreateLocalHashProvider(fileId)),
			Identity = placeholderInfo?.FileIdentity is { BindsNoNode: false } boundIdentity ? boundIdentity : null,
			ParentIdentity = parentIdentity
		};

		return localState;
	}

	/// <summary>
	/// Reads without the root check or exception mapping, so callers catch what it throws. With no
	/// override or hint, the parent identity always comes from the USN record's parent FileId.
	/// </summary>
	private LocalFile ReadLocalFile(SafeHandle handle, FileId fileId)
	{
		var path = _fileOps.GetFilePathByHandle(handle);
		var info = _fileOps.GetHandleInfo(handle);
		var placeholderInfo = _cfApi.GetStandardPlaceholderInfo(handle);

		return CreateLocalFileRecord(handle, fileId, path, info, placeholderInfo, null, null);
	}

	/// <summary>
	/// Entry for a remote node change. It finds the node's marked state, then locates the local
	/// item by mark or, failing that, by the node's expected path. It walks ancestors and resolves
	/// access before composing. Collision detection here runs only through the path-based route,
	/// and the parts carry no Trigger.
	/// </summary>
	public async Task<SnapshotResult> BuildFromRemoteAsync(Node node, CancellationToken ct)
	{
		// currentNode holds the marked state of the incoming node; node itself is the current
		// remote state.
		var currentNode = await _ralveRia.FindMarkedNode(node).ConfigureAwait(false);

		// The node's own mark is preferred; the marked node's mark is the fallback.
		FileId? fileId = node.LocalNodeInfo?.FileId ?? currentNode?.LocalNodeInfo?.FileId;
		LocalFile? localState = null;
		FileIdentityV4? identity = null;
		CollisionInfo? precomputedCollision = null;

		if (fileId is not null)
		{
			switch (ResolveLocalFileForRemote(node, fileId.Value))
			{
				case RemoteFileResolution.Locked locked:
					return new SnapshotResult.RetryLater(locked.Reason);

				case RemoteFileResolution.StaleMark:
					// The per-node mark is stale.
					currentNode = null;
					// Clearing the marked node makes the change classify as New and skips the
					// marked-parent lookup; localState stays null, so the path-based lookup below
					// runs.
					break;

				case RemoteFileResolution.Found found:
					localState = found.State;
					// An unbound placeholder identity is dropped, so the file is handled as
					// carrying no identity.
					identity = found.Identity is { BindsNoNode: false } boundIdentity ? boundIdentity : null;
					break;

				case RemoteFileResolution.Gone:
					// Local gone, fileId stale — fall through with null localState.
					break;
			}
		}

		Node[]? ancestors;
		try
		{
			// Two failure forms are handled: the exception ends the build with Skip, while a null
			// result is fatal only when no local item was found.
			ancestors = await _ralveRia.GetNodeAncestors(node).ConfigureAwait(false);
		}
		catch (UnreachableAncestorException ex)
		{
			_logger.LogDebug(ex, "Remote node {NodeId} `{NodeName}` deleted during snapshot build, skipping", node.NodeId, node.Name);
			return new SnapshotResult.Skip($"remote node {node.NodeId} deleted concurrently");
		}

		// With a local item but no ancestors, the build continues as NotWalked with no resolved
		// remote path.
		if (ancestors is null && localState is null)
		{
			_logger.LogWarning("Unreachable ancestor for node {NodeId}, aborting", node.NodeId);
			return new SnapshotResult.RetryLater("unreachable ancestor");
		}

		// Runs only when no local item came from the mark and ancestors are known; it may return a
		// self-match local item or a collision.
		if (localState is null && ancestors is not null)
		{
			(localState, identity, precomputedCollision) = await ResolveLocalByPathAsync(node, ancestors, ct).ConfigureAwait(false);
		}

		// The marked parent is fetched only when sequences differ; NonContentFlags uses it for
		// rename detection.
		Node? markedParentNode = currentNode is not null && SequenceDiffers(node, currentNode)
			? await TryGetMarkedParentNodeAsync(currentNode).ConfigureAwait(false)
			: null;

		// Permissions come from the mounted root's journal when the node has one, otherwise from
		// its own journal.
		AccessResolution access = await ResolveAccessAsync(node.MountedRoot?.JournalId ?? node.Reference.JournalId).ConfigureAwait(false);

		if (access is AccessResolution.Unavailable unavailable)
		{
			// Matches Unavailable behavior in BuildSnapshotAsync: no
			// Outcome channel — quiet retry next tick.
			_logger.LogDebug("[SNAPSHOT] node `{NodeId}` permissions unavailable for journal {JournalId}", node.NodeId, unavailable.JournalId);
			return new SnapshotResult.RetryLater($"permissions unavailable for journal {unavailable.JournalId}");
		}

		// ParentNode is the second-to-last ancestor; MarkedContentHash is the null probe when no
		// marked node is left.
		RemoteFacts remote = new()
		{
			CurrentNode = node,
			MarkedNode = currentNode,
			ParentNode = DirectParentOf(ancestors),
			MarkedParentNode = markedParentNode,
			AncestorResolution = ancestors is not null ? AncestorResolution.Resolved : AncestorResolution.NotWalked,
			CurrentContentHash = NodeHashProbe(node),
			MarkedContentHash = NodeHashProbe(currentNode)
		};

		return new SnapshotResult.Ready(await ComposeAsync(new()
		{
			Local = localState,
			Identity = identity,
			Remote = remote,
			Access = (access as AccessResolution.Resolved)?.Access,
			Collision = precomputedCollision,
			ResolvedRemotePath = ancestors is not null
				? _pathProvider.FromAncestors(ancestors)
				: null,
		}).ConfigureAwait(false));
	}

	/// <summary>
	/// Turns a path-based collision into local state when the item at the node's path is already a
	/// placeholder for this node (a self match). The collision is then dropped and the item is read
	/// as the local file. Any other collision, or none, is returned with no local state.
	/// </summary>
	private async Task<(LocalFile? localState, FileIdentityV4? identity, CollisionInfo? collision)> ResolveLocalByPathAsync(
		Node node,
		Node[] ancestors,
		CancellationToken ct)
	{
		var collision = await DetectCollisionByPathAsync(node, ancestors, ct).ConfigureAwait(false);

		if (collision is not { IsSelfMatch: true })
			return (null, null, collision);

		try
		{
			// A second open by FileId; the detection handle was already closed when
			// DetectCollisionByPathAsync returned.
			using var colliderHandle = _pathProvider.OpenHandle(
				collision.ColliderFileId,
				MetadataOnlyAccess,
				System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete,
				backupSemantics: true,
				reparsePoint: false,
				true,
				followRename: false);

			var localState = ReadLocalFile(colliderHandle, collision.ColliderFileId);

			return (localState, localState.Identity, null);
		}
		catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or System.IO.IOException or UnauthorizedAccessException)
		{
			// Self-match placeholder evicted between detection and read; keep collision for tick-after rebind.
			_logger.LogDebug(ex, "Self-match placeholder vanished during snapshot build for `{NodeId}`", node.NodeId);
			return (null, null, collision);
		}
	}

	/// <summary>
	/// <para>
	/// fileId resolution for remote-sync path. Discriminated read result keeps the failure modes apart — gone, stale mark, found state and transient retry must not collapse to the same null.
	/// </para>
	/// </summary>
	private RemoteFileResolution ResolveLocalFileForRemote(Node node, FileId fid)
	{
		// Opens the marked FileId and checks that the item still belongs to this node. Example
		// with incoming node N: a placeholder naming node M gives StaleMark (duplicate FileId),
		// and so does a non-placeholder when N has no mark. An unbound placeholder, one naming N,
		// or a non-placeholder while N has a mark gives Found.
		SafeHandle? handle;
		try
		{
			handle = _pathProvider.OpenHandle(
				fid,
				MetadataOnlyAccess,
				System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete,
				backupSemantics: true,
				reparsePoint: false,
				true,
				followRename: false);
		}
		catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or System.IO.IOException or UnauthorizedAccessException)
		{
			return ResolveReadFailure(ex, fid);
		}

		// From here the handle is disposed on every path, including the early returns.
		using (handle)
		{
			try
			{
				var path = _fileOps.GetFilePathByHandle(handle);

				if (!FileSystemHelper.IsUnderRoot(path, _pathProvider.GetRootPath()))
				{
					_logger.LogDebug("File `{FileId}` resolved to `{Path}` outside sync root, treating as gone", fid, path);
					return new RemoteFileResolution.Gone();
				}

				var basicPlaceholder = _cfApi.GetBasicPlaceholderInfo(handle);

				if (basicPlaceholder is not null)
				{
					var identity = basicPlaceholder.FileIdentity;

					if (!identity.BindsNoNode && basicPlaceholder.FileIdentity.NodeId != node.NodeId)
					{
						_logger.LogWarning("File at {FileId} belongs to node {OtherNodeId}, not {NodeId} — duplicate FileId",
							fid, basicPlaceholder.FileIdentity.NodeId, node.NodeId);

						return new RemoteFileResolution.StaleMark();
					}
				}
				else if (node.LocalNodeInfo is null)
				{
					_logger.LogWarning("Marked FileId {FileId} for node {NodeId} points to non-placeholder file, skipping", fid, node.NodeId);
					return new RemoteFileResolution.StaleMark();
				}

				var localState = ReadLocalFile(handle, fid);
				return new RemoteFileResolution.Found(localState, basicPlaceholder?.FileIdentity);
			}
			catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or System.IO.IOException or InvalidPlaceholderMetadataException)
			{
				return ResolveReadFailure(ex, fid);
			}
		}
	}

	/// <summary>
	/// Items classified as gone map to Gone; any other failure becomes Locked, so the node is
	/// retried on a later pass.
	/// </summary>
	private RemoteFileResolution ResolveReadFailure(Exception ex, FileId fid)
	{
		if (ErrorPolicy.Classify(ex) == FailureKind.ItemGone)
			return new RemoteFileResolution.Gone();

		_logger.LogDebug(ex, "File `{FileId}` unreadable during remote entry (hr=0x{HResult:X8}), will retry", fid, ex.HResult);
		return new RemoteFileResolution.Locked($"File {fid} unreadable: {ex.GetType().Name} (hr=0x{ex.HResult:X8})");
	}

	/// <summary>
	/// Chooses the remote route from what the local side provided. An identity goes through
	/// tracing, and a local item without one is matched by name under its parent. No local item at
	/// all yields empty facts with NotApplicable access. Only the tracked route can report a traced
	/// replica.
	/// </summary>
	private async Task<(RemoteFacts remote, LocalPath? resolvedRemotePath, AccessResolution access, bool isTracedReplica)> ResolveRemoteStateAsync(
		FileIdentityV4? identity,
		LocalFile? localState,
		JournalChange change,
		CancellationToken ct)
	{
		if (identity is { } id)
		{
			return await ResolveTrackedRemoteStateAsync(id, change, ct).ConfigureAwait(false);
		}

		if (localState is not null)
		{
			var (remote, path, access) = await ResolveUntrackedRemoteStateAsync(localState, change.ParentId, ct).ConfigureAwait(false);
			return (remote, path, access, false);
		}

		return (EmptyRemoteFacts, null, new AccessResolution.NotApplicable(), false);
	}

	/// <summary>
	/// <para>
	/// Remote state for a local item that carries an identity: traces the node, finds its
	/// marked state and ancestors, and resolves access. A traced-resilient resolution marks
	/// the identity as a replica.
	/// </para>
	/// </summary>
	private async Task<(RemoteFacts remote, LocalPath? resolvedRemotePath, AccessResolution access, bool isTracedReplica)> ResolveTrackedRemoteStateAsync(
		FileIdentityV4 id,
		JournalChange change,
		CancellationToken ct)
	{
		var result = await _ralveRia.TraceNode(id, ct).Operation().ConfigureAwait(false);
		var currentNode = result.Node;
		// A TracedResilient resolution flags a replica; BuildSnapshotAsync then skips the
		// reconcile when a local item exists.
		var isTracedReplica = result.Resolution == TraceResolution.TracedResilient;

		Node? markedNode;
		if (currentNode is null)
		{
			_logger.LogTrace("[SNAPSHOT] `{FileId}` TraceNode({Identity}) → {Resolution}", change.FileId, id, result.Resolution);
			// With no current node, the marked node is looked up by the identity itself, so a node
			// that is gone can still classify as Deleted.
			markedNode = await _ralveRia.FindMarkedNode(id).ConfigureAwait(false);
		}
		else
			markedNode = await _ralveRia.FindMarkedNode(currentNode).ConfigureAwait(false);

		Node[]? ancestors = null;
		// Stays NotWalked when tracing found no node.
		AncestorResolution ancestorResolution = AncestorResolution.NotWalked;
		if (currentNode is not null)
		{
			try
			{
				ancestors = await _ralveRia.GetNodeAncestors(currentNode).ConfigureAwait(false);
				ancestorResolution = AncestorResolution.Resolved;
			}
			catch (UnreachableAncestorException)
			{
				// Tombstone chain or genuinely severed ancestor walk.
				_logger.LogDebug("Unreachable ancestors for `{FileId}` — recorded, facts conclude remote-gone", change.FileId);
				ancestorResolution = AncestorResolution.Unreachable;
			}
		}

		Node? markedParentNode = null;
		AccessResolution access = new AccessResolution.NotApplicable();
		// An unreachable chain leaves access NotApplicable and no marked parent; ComposeAsync then
		// reports no change.
		if (currentNode is not null && ancestorResolution != AncestorResolution.Unreachable)
		{
			if (markedNode is not null && SequenceDiffers(currentNode, markedNode))
				markedParentNode = await TryGetMarkedParentNodeAsync(markedNode).ConfigureAwait(false);

			access = await ResolveAccessAsync(currentNode.MountedRoot?.JournalId ?? currentNode.Reference.JournalId).ConfigureAwait(false);
		}

		// The current hash is the null probe when the chain is unreachable or no node was traced.
		// The marked hash falls back to a hash looked up by the identity when there is no marked
		// node.
		var remote = new RemoteFacts
		{
			CurrentNode = currentNode,
			MarkedNode = markedNode,
			ParentNode = DirectParentOf(ancestors),
			MarkedParentNode = markedParentNode,
			AncestorResolution = ancestorResolution,

			CurrentContentHash = ancestorResolution != AncestorResolution.Unreachable && currentNode is not null
				? NodeHashProbe(currentNode)
				: NullHashProbe,

			MarkedContentHash = markedNode is not null
				? NodeHashProbe(markedNode)
				: new(() => _ralveRia.GetContentHash(id))
		};

		// A path is given only when ancestors were resolved.
		return (remote, ancestors is not null
				? _pathProvider.FromAncestors(ancestors)
				: null,
			access,
			isTracedReplica);
	}

	/// <summary>
	/// <para>
	/// No identity means no local evidence of this node, so the node is looked up by name
	/// under the parent placeholder identified by <paramref name="parentFileId"/>.
	/// </para>
	/// </summary>
	private async Task<(RemoteFacts remote, LocalPath? resolvedRemotePath, AccessResolution access)> ResolveUntrackedRemoteStateAsync(
		LocalFile localState,
		FileId parentFileId,
		CancellationToken ct)
	{
		// A name match is never confirmed by a mark, so MarkedNode stays null and a found node
		// classifies as New.
		var (currentNode, parentNode) = await FindUntrackedRemoteCandidateAsync(localState, parentFileId, ct).ConfigureAwait(false);

		// Journal precedence: the current node's mount, its journal, then the parent's mount and
		// journal. Example: no match but a parent in journal J gives access for J; with neither
		// node known, access is NotApplicable.
		var journalId = currentNode?.MountedRoot?.JournalId ?? currentNode?.Reference.JournalId
			?? parentNode?.MountedRoot?.JournalId ?? parentNode?.Reference.JournalId;

		AccessResolution access = journalId is { } accessJournalId
			? await ResolveAccessAsync(accessJournalId).ConfigureAwait(false)
			: new AccessResolution.NotApplicable();

		// Resolved status and a path are given only when both nodes are known; the path is built
		// from the parent and the node alone.
		return (new RemoteFacts
		{
			CurrentNode = currentNode,
			MarkedNode = null,
			ParentNode = parentNode,
			MarkedParentNode = null,
			AncestorResolution = currentNode is not null && parentNode is not null
				? AncestorResolution.Resolved
				: AncestorResolution.NotWalked,
			CurrentContentHash = NodeHashProbe(currentNode),
			MarkedContentHash = NullHashProbe
		},
			currentNode is not null && parentNode is not null
				? _pathProvider.FromAncestors([parentNode, currentNode])
				: null,
			access);
	}

	/// <summary>
	/// The parent is opened by the change's ParentId and must be a placeholder bound to a node;
	/// otherwise both results stay null. Failures to open or read the parent are logged and also
	/// give nulls.
	/// </summary>
	private async Task<(Node? currentNode, Node? parentNode)> FindUntrackedRemoteCandidateAsync(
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
				MetadataOnlyAccess,
				System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete,
				backupSemantics: true,
				reparsePoint: false,
				true,
				followRename: false);

			var parentPlaceholder = _cfApi.GetBasicPlaceholderInfo(parentHandle);

			if (parentPlaceholder is { FileIdentity.BindsNoNode: false })
			{
				var fileName = localState.Path.Name;
				var matches = await _ralveRia.FindNodesByName(parentPlaceholder.FileIdentity, fileName).ConfigureAwait(false);

				var localType = localState.IsDirectory ? NodeType.Directory : NodeType.File;
				currentNode = SelectUntrackedRemoteCandidate(matches, localType, fileName, parentPlaceholder.FileIdentity, _logger);

				if (currentNode is not null)
				{
					// With a match, the parent comes from the match's own ancestor chain, not from
					// the parent placeholder.
					var pathAncestors = await _ralveRia.GetNodeAncestors(currentNode).ConfigureAwait(false);
					parentNode = DirectParentOf(pathAncestors);
				}
				else
				{
					// Without a match, the parent is whatever the parent placeholder's identity
					// traces to, so access can still be resolved.
					var parentResult = await _ralveRia.TraceNode(parentPlaceholder.FileIdentity, ct).Operation().ConfigureAwait(false);
					parentNode = parentResult.Node;
				}
			}
		}
		catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or System.IO.IOException or UnauthorizedAccessException or InvalidPlaceholderMetadataException)
		{
			_logger.LogDebug(ex, "Failed to resolve untracked remote state for `{Path}`", localState.Path);
		}

		return (currentNode, parentNode);
	}

	/// <summary>
	/// <para>
	/// Picks the single same-type candidate; among several, the single marked one. Otherwise
	/// there is no unique adoption target.
	/// </para>
	/// </summary>
	internal static Node? SelectUntrackedRemoteCandidate(Node[] matches, NodeType localType, string fileName, FileIdentityV4 parentIdentity, ILogger logger)
	{
		// Example with a local file: matches [file A, directory B, file C marked] give typeMatched
		// [A, C], then marked [C], so C is chosen; with A also marked there is no unique target.
		var typeMatched = matches.Where(n => n.NodeType == localType).ToArray();

		if (typeMatched.Length == 1)
			return typeMatched[0];

		if (typeMatched.Length > 1)
		{
			var marked = typeMatched.Where(static n => n.LocalNodeInfo is not null).ToArray();

			if (marked.Length == 1)
				return marked[0];

			// Reached with two or more same-type matches of which zero or several are marked; no
			// same-type match returns null without logging.
			logger.LogDebug(
				"ResolveUntrackedRemoteState: `{Name}` under parent {ParentJournalId}/{ParentNodeId} — {Total} candidate(s), {TypeMatched} type-matched, {Marked} marked; no unique adoption target — uploading as fresh node",
				fileName, parentIdentity.JournalId, parentIdentity.NodeId, matches.Length, typeMatched.Length, marked.Length);
		}

		return null;
	}

	/// <summary>
	/// <para>
	/// Marked parent node only matters for rename detection in ComputeRemoteChangeType. Failures are soft.
	/// </para>
	/// </summary>
	private async Task<Node?> TryGetMarkedParentNodeAsync(Node markedNode)
	{
		// Walks the marked ancestors rather than the current ones; an unreachable chain gives
		// null, which NonContentFlags reads as no known marked parent.
		try
		{
			var ancestors = await _ralveRia.GetNodeMarkedAncestors(markedNode).ConfigureAwait(false);
			return DirectParentOf(ancestors);
		}
		catch (UnreachableAncestorException)
		{
			return null;
		}
	}

	private async Task<AccessResolution> ResolveAccessAsync(Guid journalId)
	{
		Permissions? current = await _permissionCache.GetPermissionsAsync(journalId).ConfigureAwait(false);
		// Null permissions mean Unavailable; callers turn that into RetryLater.
		return current is { } _p ? new AccessResolution.Resolved(new JournalAccess(journalId, _p)) : new AccessResolution.Unavailable(journalId);
	}

	// Classifies the remote delta between the current and the marked node; content hashes
	// are only compared for an unmarked file whose sequence differs.
	private static ValueTask<RemoteChangeType> ComputeRemoteChangeTypeAsync(RemoteFacts remote, FileIdentityV4? localIdentity)
	{
		var currentNode = remote.CurrentNode;
		var markedNode = remote.MarkedNode;

		// No current node: a marked node means Deleted; without one, a local identity alone reads
		// as PathChanged, and nothing at all reads as None.
		if (currentNode is null)
		{
			if (markedNode is not null)
				return ValueTask.FromResult(RemoteChangeType.Deleted);

			return ValueTask.FromResult(localIdentity is not null
				? RemoteChangeType.PathChanged
				: RemoteChangeType.None);
		}

		var mountJournalFlags = MountJournalFlags(localIdentity, currentNode);

		// No marked node normally means New. Example: an identity in journal J1 whose node now
		// sits in J2 under a different node id gives PathChanged | JournalChanged instead.
		if (markedNode is null)
		{
			if (localIdentity is { } li && mountJournalFlags.HasFlag(RemoteChangeType.JournalChanged) && currentNode.NodeId != li.NodeId)
				return ValueTask.FromResult(RemoteChangeType.PathChanged | mountJournalFlags);

			return ValueTask.FromResult(RemoteChangeType.New | mountJournalFlags);
		}

		var flags = NonContentFlags(currentNode, markedNode, remote.ParentNode, remote.MarkedParentNode) | mountJournalFlags;

		// Hashes are compared only for files whose sequence differs and that carry no mark
		// themselves; otherwise the non-content flags are final.
		if (!SequenceDiffers(currentNode, markedNode) || currentNode.NodeType != NodeType.File || currentNode.LocalNodeInfo is not null)
			return ValueTask.FromResult(flags);

		// Only this path awaits anything; every other return completes synchronously through
		// ValueTask.FromResult.
		return ContentComparedFlagsAsync(flags, remote.CurrentContentHash, remote.MarkedContentHash);
	}

	/// <summary>
	/// <para>
	/// Name comparison ignores case — a case shift alone is no rename to relay.
	/// </para>
	/// </summary>
	private static RemoteChangeType NonContentFlags(Node currentNode, Node markedNode, Node? parentNode, Node? markedParentNode)
	{
		var flags = RemoteChangeType.None;

		if (SequenceDiffers(currentNode, markedNode))
			flags |= RemoteChangeType.SequenceChanged;

		// Example: marked name Report.txt and current name report.TXT under the same parent give
		// no PathChanged. The same name under parent P2 when the marked parent was P1 does. A null
		// current parent also differs from a known marked parent.
		if (!string.Equals(currentNode.Name, markedNode.Name, StringComparison.OrdinalIgnoreCase) || (markedParentNode is not null && parentNode?.NodeId != markedParentNode.NodeId))
			flags |= RemoteChangeType.PathChanged;

		// A node that moved to another journal since it was marked.
		if (currentNode.Reference.JournalId != markedNode.Reference.JournalId)
			flags |= RemoteChangeType.JournalChanged;

		return flags;
	}

	/// <summary>
	/// <para>
	/// Adds the content-changed flag only when both hashes are known and differ.
	/// </para>
	/// </summary>
	private static async ValueTask<RemoteChangeType> ContentComparedFlagsAsync(
		RemoteChangeType nonContentFlags,
		Lazy<Task<ContentHash?>> currentHashProbe,
		Lazy<Task<ContentHash?>> markedHashProbe)
	{
		// Awaited in turn, current first; each Lazy fetches only once, so a hash already read by
		// ComputeViewerContentDivergedAsync is reused.
		var currentHash = await currentHashProbe.Value.ConfigureAwait(false);
		var markedHash = await markedHashProbe.Value.ConfigureAwait(false);

		if (currentHash is not null && markedHash is not null && !currentHash.Equals(markedHash))
			return nonContentFlags | RemoteChangeType.ContentChanged;

		return nonContentFlags;
	}

	/// <summary>
	/// <para>
	/// Compares the sequence numbers, taken from the mounted root where there is one,
	/// and the node's own reference sequence.
	/// </para>
	/// </summary>
	internal static bool SequenceDiffers(Node current, Node marked)
	{
		// Example: current with mounted sequence 5 and reference sequence 3, marked unmounted with
		// reference sequence 5, gives 5 == 5 on the first test but 3 != 5 on the second, so true.
		var currentSeq = current.MountedRoot?.Sequence ?? current.Reference.Sequence;
		var markedSeq = marked.MountedRoot?.Sequence ?? marked.Reference.Sequence;

		return currentSeq != markedSeq || current.Reference.Sequence != marked.Reference.Sequence;
	}

	/// <summary>
	/// Example: identity journal J1 with node journal J2 gives JournalChanged. The same journal and
	/// a different node id on a mounted node also gives JournalChanged. The same journal without a
	/// mount gives None.
	/// </summary>
	private static RemoteChangeType MountJournalFlags(FileIdentityV4? localIdentity, Node currentNode)
	{
		if (localIdentity is not { } li)
			return RemoteChangeType.None;

		if (currentNode.Reference.JournalId != li.JournalId)
			return RemoteChangeType.JournalChanged;

		if (currentNode.NodeId != li.NodeId && currentNode.MountedRoot is not null)
			return RemoteChangeType.JournalChanged;

		return RemoteChangeType.None;
	}

	/// <summary>
	/// The node itself is last in the array, so ^2 is its parent. Example: [root, A, B] gives A; a
	/// single-element or null array gives null.
	/// </summary>
	private static Node? DirectParentOf(Node[]? ancestors)
	{
		if (ancestors is null || ancestors.Length < 2)
			return null;

		// Returned root-first.
		return ancestors[^2];
	}

	/// <summary>
	/// One shared probe that resolves to null, used wherever a hash cannot be known.
	/// </summary>
	private static readonly Lazy<Task<ContentHash?>> NullHashProbe = new(static () => Task.FromResult<ContentHash?>(null));

	/// <summary>
	/// Used when there is no local item and no identity; AncestorResolution is left at its default
	/// value.
	/// </summary>
	private static readonly RemoteFacts EmptyRemoteFacts = new()
	{
		CurrentNode = null,
		MarkedNode = null,
		ParentNode = null,
		MarkedParentNode = null,
		CurrentContentHash = NullHashProbe,
		MarkedContentHash = NullHashProbe
	};

	/// <summary>
	/// A missing node shares NullHashProbe; otherwise the hash is fetched once, on first read.
	/// </summary>
	private Lazy<Task<ContentHash?>> NodeHashProbe(Node? node)
	{
		if (node is not { } n)
			return NullHashProbe;

		return new(() => _ralveRia.GetContentHash(n));
	}

	/// <summary>
	/// <para>
	/// Local-side hash provider: reopens the file by its FileId and hashes its content.
	/// </para>
	/// </summary>
	private Func<HashType, ContentHash> CreateLocalHashProvider(FileId fileId)
	{
		// Every call reopens the file by FileId for reading and hashes its full content with the
		// requested algorithm.
		return hashType =>
		{
			using var handle = _pathProvider.OpenHandle(
					fileId,
					DesiredAccess.GENERIC_READ,
					System.IO.FileShare.Read,
					backupSemantics: true, // can open directories too
					reparsePoint: false,  // keep symlink as is
					true,
					followRename: false
					);

			// The FileStream gets a non-owning SafeFileHandle, so only the outer handle's using
			// closes the OS handle.
			using var fileStream = new FileStream(new SafeFileHandle(handle.DangerousGetHandle(), false), FileAccess.Read);
			using var contentHashingStream = new ContentHashingStream(hashType);

			// Nothing caches the result here; each invocation reads the whole file again.
			fileStream.CopyTo(contentHashingStream);

			var hash = new ContentHash
			{
				HashType = hashType,
				Value = contentHashingStream.GetHashAndReset()
			};

			return hash;
		};
	}

	/// <summary>
	/// Inputs gathered by the two build paths and handed to ComposeAsync.
	/// </summary>
	private readonly record struct SnapshotParts
	{
		public required LocalFile? Local { get; init; }
		public required FileIdentityV4? Identity { get; init; }
		public required RemoteFacts Remote { get; init; }
		public required JournalAccess? Access { get; init; }
		public required CollisionInfo? Collision { get; init; }
		public required LocalPath? ResolvedRemotePath { get; init; }
		/// <summary>
		/// Not required, so the remote entry can leave it at default.
		/// </summary>
		public JournalChange Trigger { get; init; }
	}
}
