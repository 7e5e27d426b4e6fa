/*
 * Turns a synced local path into live sharing data and applies sharing changes for it.
 * GetSharingDataObservable resolves the path's placeholder to a node on each refresh signal, then
 * reloads on access-change events for that node's journal. ProcessNode builds the owner, the users
 * with access and the share-link entry from the share operations. The write methods (InviteUsers,
 * UpdateRole, CreateShareLink) all go through GetNode first, which can turn the item into a mount
 * and rewrite its placeholder identity, so later calls act on the mounted root.
 */
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts;
using EvriLix.Shared;
using EvriLix.Shared.Utility.Handles;
using R3;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;

namespace EvriLix.Sharing.Services;

public class SharingDataAccess : ISharingDataAccess
{
	private readonly ICloudFilterApiV4 _cloudFilterApi;
	private readonly IRalveRiaJournalNodeOperations _nodeOperations;
	private readonly IRalveRiaShareOperations _shareOperations;
	private readonly ICurrentUserProvider _userProvider;
	private readonly IIdentitiesMappingService _identitiesMapping;
	private readonly IRalveRiaChangesSource _ralveRiaChanges;
	private readonly IRalveRiaShareLinkOperations _linkshareOperations;
	private readonly IExceptionHandler<SharingDataAccess> _exceptionHandler;


	public SharingDataAccess(
		ICloudFilterApiV4 cloudFilterApi,
		IRalveRiaJournalNodeOperations nodeOperations,
		IRalveRiaShareOperations shareOperations,
		ICurrentUserProvider userProvider,
		IIdentitiesMappingService identitiesMapping,
		IRalveRiaChangesSource ralveRiaChanges,
		IRalveRiaShareLinkOperations linkshareOperations,
		ILogger<SharingDataAccess> logger,
		IExceptionHandler<SharingDataAccess> exceptionHandler
	)
	{
		_cloudFilterApi = cloudFilterApi;
		_nodeOperations = nodeOperations;
		_shareOperations = shareOperations;
		_userProvider = userProvider;
		_identitiesMapping = identitiesMapping;
		_ralveRiaChanges = ralveRiaChanges;
		_linkshareOperations = linkshareOperations;
		_exceptionHandler = exceptionHandler;
	}


	public Observable<ItemSharingData?> GetSharingDataObservable(string path, Observable<Unit> refreshObservable)
	{
		// Each refresh signal reopens the file with read, write and delete sharing, reads its
		// placeholder identity and looks up the node; an unsynced item yields a null node rather
		// than an error.
		var nodeObservable = refreshObservable.SelectAwait(async (_, ct) =>
		{
			SafeWin32FileHandle handle = new(path, 0, FileShare.Read | FileShare.Write | FileShare.Delete, false, true);
			try
			{
				var itemData = _cloudFilterApi.GetBasicPlaceholderInfo(handle);
				if (itemData == null)
					return null;

				return await _nodeOperations.FindNode(itemData.FileIdentity);
			}
			finally
			{
				handle?.Dispose();
			}
		});

		// Each resolved node is emitted at once via Prepend, then again whenever an access change
		// arrives for its journal. Drop ignores values that arrive while ProcessNode is still
		// running. Publish().RefCount() shares one pipeline among subscribers while any remain
		// subscribed.
		return nodeObservable.SelectMany(node =>
				_ralveRiaChanges.AccessChangedObservable
					.Where(n => n.ChangedJournal == node?.Reference.JournalId)
					.Select(_ => node)
					.Prepend(node))
			.SelectAwait((node, ct) => ProcessNode(node, ct), AwaitOperation.Drop, false)
			.Publish()
			.RefCount();
	}


	/// <summary>
	/// Returns null when there is no node or no signed-in user. Any failure, including an unmapped
	/// permission thrown by MapAccess, is reported to the exception handler and also ends in null.
	/// </summary>
	private async ValueTask<ItemSharingData?> ProcessNode(Node? node, CancellationToken ct)
	{
		try
		{
			if (node == null)
				return null;

			var currentUser = _userProvider.User;
			if (currentUser == null)
				return null;

			// Users are listed on the mounted root's journal when there is one, otherwise on the
			// node's own journal.
			var users = await _shareOperations.ListUsers(node.MountedRoot?.JournalId ?? node.Reference.JournalId);

			// Only entries of AccessType.User are mapped to emails; any identity missing from the
			// map is shown as "Unknown".
			var emailsMap = await _identitiesMapping.MapUserIdentitiesToEmails(
				users.Where(u => u.AccessType == AccessType.User)
					.Select(u => u.IdentityId)
					.ToArray(), ct);

			var owner = users.FirstOrDefault(u => u.Permissions == Permissions.Owner);
			var ownerData = owner == null ? null : new ShareUser
			{
				Identity = owner.IdentityId,
				DisplayName = emailsMap.GetValueOrDefault(owner.IdentityId, "Unknown"),
				Access = MapAccess(owner.Permissions),
				AccessType = owner.AccessType,
				IsMe = currentUser.Uuid == owner.IdentityId,
				CanChangePermissions = owner.IdentityId == currentUser.Uuid || currentUser.Uuid == owner.IdentityId, //Owner can change their own permissions
				HasAccepted = false
			};

			// Non-owner entries are split by the AccessType.User predicate. The second part's
			// first entry is used below as the share-link identity.
			var (usersData, linkshareData) = users.Where(u => u.Permissions != Permissions.Owner).Select(user => new ShareUser
			{
				Identity = user.IdentityId,
				DisplayName = emailsMap.GetValueOrDefault(user.IdentityId, "Unknown"),
				Access = MapAccess(user.Permissions),
				AccessType = user.AccessType,
				IsMe = user.IdentityId == currentUser.Uuid,
				CanChangePermissions = owner?.IdentityId == currentUser.Uuid || currentUser.Uuid == user.IdentityId, //Owner can change permissions, user can leave
				HasAccepted = true
			}).Split(user => user.AccessType == AccessType.User);

			// The share-link lookup runs only when the second part is non-empty.
			var linkshareInfo = linkshareData.Length == 0 ? null : await _linkshareOperations.GetInfo(linkshareData.First().Identity, ct).Operation();

			return new ItemSharingData
			{
				IsDirectory = node.NodeType == NodeType.Folder,
				IsShared = usersData.Length > 1,
				Owner = ownerData,
				UsersWithAccess = usersData,
				ShareLink = linkshareInfo,
				ShareLinkUser = linkshareData.FirstOrDefault()
			};
		}
		catch (Exception ex)
		{
			_exceptionHandler.HandleAsError(ex, "Failed processing sharing data");
		}

		return null;
	}


	/// <summary>
	/// An unlisted permission throws, which ProcessNode turns into a null result.
	/// </summary>
	private ShareAccess MapAccess(Permissions permissions) => permissions switch
	{
		Permissions.Admin => ShareAccess.Admin,
		Permissions.Editor => ShareAccess.Editor,
		Permissions.Viewer => ShareAccess.Viewer,
		Permissions.Owner => ShareAccess.Owner,
		_ => throw new ArgumentOutOfRangeException(nameof(permissions), permissions, null)
	};

	private Permissions MapPermissions(ShareAccess access) => access switch
	{
		ShareAccess.Owner => Permissions.Owner,
		ShareAccess.Admin => Permissions.Admin,
		ShareAccess.Editor => Permissions.Editor,
		ShareAccess.Viewer => Permissions.Viewer,
		_ => throw new ArgumentOutOfRangeException(nameof(access), access, null)
	};

	/// <summary>
	/// Emails are resolved to identities first. Access is then changed for each resolved identity
	/// in parallel, with at most one operation per processor, and all use the same role.
	/// </summary>
	public async Task InviteUsers(string path, ShareAccess role, string[] emails, CancellationToken cancellationToken = default)
	{
		var node = await GetNode(path, cancellationToken);

		// map emails to identities
		var identitiesDictionary = await _identitiesMapping.MapIdentitiesByEmails(emails, cancellationToken);


		await Parallel.ForEachAsync(identitiesDictionary.Values.ToAsyncEnumerable(),
			new ParallelOptions
			{
				CancellationToken = cancellationToken,
				MaxDegreeOfParallelism = Environment.ProcessorCount
			},
			async (identity, ct) =>
			{
				await _shareOperations.ChangeAccess(node.Reference, node.MountedRoot, identity, MapPermissions(role), ct).Operation();
			});
	}

	/// <summary>
	/// The handle stays open across the awaits, because the placeholder may need updating after the
	/// mount is created. It is disposed on every path, including the throws.
	/// </summary>
	private async Task<Node> GetNode(string path, CancellationToken cancellationToken)
	{
		SafeWin32FileHandle fileHandle = new(path, 0, FileShare.Read | FileShare.Write | FileShare.Delete, false, true);
		try
		{
			var itemData = _cloudFilterApi.GetBasicPlaceholderInfo(fileHandle);
			if (itemData == null)
				throw new InvalidOperationException("Item is not synced");

			var node = await _nodeOperations.FindNodeRaw(itemData.FileIdentity.JournalId, itemData.FileIdentity.NodeId);
			if (node == null)
				throw new InvalidOperationException("Could not find node for item");

			//Nodes without mounted rot -> convert node to mount
			if (node.MountedRoot == null)
			{
				// A node with no mounted root is made into a mount so that sharing calls have a
				// mounted root to target.
				node = await _shareOperations.TransformIntoMount(node.Reference, cancellationToken).Operation();

				// Update CF identity so mount root can be changed directly
				_cloudFilterApi.UpdatePlaceholder(fileHandle, new PlaceholderUpdateData<FileIdentityV4>
				{
					FileIdentity = new FileIdentityV4
					{
						JournalId = node.Reference.JournalId,
						Sequence = node.Reference.Sequence,
						NodeId = node.NodeId,
						MountedRootJournalId = node.MountedRoot?.JournalId ?? Guid.Empty,
						MountedRootSequence = node.MountedRoot?.Sequence ?? 0
					},
					UpdateFlags = CfUpdateFlags.MarkInSync
				});

				//should never happen
				if (node.MountedRoot == null)
					throw new InvalidOperationException("Mounted root was not created");
			}

			return node;
		}
		finally
		{
			fileHandle?.Dispose();
		}
	}

	/// <summary>
	/// Changes a single user's access on the node's mounted root, which GetNode ensures exists.
	/// </summary>
	public async Task UpdateRole(string path, ShareUser user, ShareAccess newAccess, CancellationToken ct)
	{
		var node = await GetNode(path, ct);
		await _shareOperations.ChangeAccess(node.Reference, node.MountedRoot, user.Identity, MapPermissions(newAccess), ct).Operation();
	}

	/// <summary>
	/// The null-forgiving access on MountedRoot relies on GetNode, which throws unless a mounted
	/// root is present.
	/// </summary>
	public async Task<ShareLinkData> CreateShareLink(string path, DateTimeOffset expirationDate, CancellationToken ct)
	{
		var node = await GetNode(path, ct);

		// 16 random bytes from the cryptographic generator; base64 turns them into 24 characters,
		// ending in two padding characters.
		var secureCode = new byte[16];
		RandomNumberGenerator.Fill(secureCode);

		var result = await _linkshareOperations.Create(node.MountedRoot!.JournalId, new ShareLinkSpec
		{
			ExpirationDate = expirationDate,
			SecureCode = secureCode
		}, ct).Operation();

		// The expiration date returned is the one requested, not a value read back from the create
		// result.
		return new ShareLinkData
		{
			ShareLinkId = result.ShareLinkId,
			LinkSecret = Convert.ToBase64String(result.LinkSecret),
			ExpirationDate = expirationDate,
			SecureCode = Convert.ToBase64String(secureCode)
		};
	}

	/// <summary>
	/// Revokes by link id alone, with no path or node lookup.
	/// </summary>
	public async Task RevokeShareLink(Guid shareLinkId, CancellationToken ct)
	{
		await _linkshareOperations.Revoke(shareLinkId, ct).Operation();
	}
}
