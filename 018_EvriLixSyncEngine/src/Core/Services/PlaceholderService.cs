using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using static Windows.Win32.PInvoke;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.SyncEngine.Core.Services;

/// <summary>
/// Manages CF placeholder lifecycle: create, update, convert, strip, and pin state.
/// </summary>
internal sealed class PlaceholderService : IPlaceholderService
{
	/// <summary>
	/// Collaborator for placeholder operations.
	/// </summary>
	private readonly ICloudFilterApiV4 _cloudFilterApi;

	/// <summary>
	/// Collaborator for placeholder operations.
	/// </summary>
	private readonly ISyncRootPathProvider _pathProvider;

	/// <summary>
	/// Collaborator for placeholder operations.
	/// </summary>
	private readonly IFileOperationWrapper _fileOps;

	/// <summary>
	/// Collaborator for placeholder operations.
	/// </summary>
	private readonly IPathHashConverter _pathHashConverter;

	/// <summary>
	/// Collaborator for placeholder operations.
	/// </summary>
	private readonly ILogger<PlaceholderService> _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="PlaceholderService"/> class.
	/// </summary>
	public PlaceholderService(
		ICloudFilterApiV4 cloudFilterApi,
		ISyncRootPathProvider pathProvider,
		IFileOperationWrapper fileOps,
		IPathHashConverter pathHashConverter,
		ILogger<PlaceholderService> logger)
	{
		_cloudFilterApi = cloudFilterApi;
		_pathProvider = pathProvider;
		_fileOps = fileOps;
		_pathHashConverter = pathHashConverter;
		_logger = logger;
	}

	/// <inheritdoc />
	public Task CreateAsync(
		Node node,
		string parentPath,
		FileIdentityV4 identity,
		CancellationToken ct)
	{
		// The colliding item is moved to this same path's deconflicted variant, so fullPath must
		// be computed before any retry.
		var fullPath = Path.Combine(parentPath, node.Name);
		// One node in, one result out; First is safe only because the batch holds exactly this
		// node.
		var result = _cloudFilterApi.CreatePlaceholdersV4([node], LocalPath.Parse(parentPath)).First();

		// An item already occupying the slot is either this node's own placeholder or a
		// colliding item that must be moved aside before the placeholder is re-created.
		if (result.Exception is COMException { } deconflicting &&
			deconflicting.IsWin32Error(WIN32_ERROR.ERROR_ALREADY_EXISTS))
		{
			// An existing placeholder for the same node is updated in place instead of
			// being moved aside.
			if (IsExistingPlaceholderForSameNode(fullPath, node.NodeId))
			{
				_logger.LogInformation(
					"Item at `{Path}` is already a placeholder for node {NodeId}, updating identity",
					_pathHashConverter.GetHashedPath(fullPath),
					node.NodeId);

				// The handle is opened by file ID rather than path, so a rename between the check
				// above and this open still reaches the same item.
				var existingFileId = _fileOps.GetFileId(fullPath);
				using var existingHandle = _pathProvider.OpenHandle(
					existingFileId,
					DesiredAccess.WriteAttributes,
					FileShare.ReadWrite | FileShare.Delete,
					backupSemantics: true,
					isAsync: false,
					throwOnError: true);

				// Updating in place keeps local content and pin state that a re-create would lose;
				// the node's size is written so the placeholder reports the server length.
				_cloudFilterApi.UpdatePlaceholder(
					existingHandle,
					new PlaceholderUpdateData<FileIdentityV4>
					{
						FileIdentity = identity,
						UpdateFlags = CfUpdateFlags.MarkInSync,
						FileMetadata = new CfFsMetadata
						{
							FileInfo = FileBasicInfo.Current,
							FileSize = node.Size,
						},
					});
				return Task.CompletedTask;
			}

			_logger.LogWarning(
				"Item already exists at `{Path}`, moving collider, NodeId={NodeId}",
				_pathHashConverter.GetHashedPath(fullPath),
				node.NodeId);
			// The collider keeps its data under a new name; only the original slot is freed for
			// the placeholder.
			var deconflicted = _fileOps.GetDeconflictingPath(fullPath);
			_fileOps.Move(fullPath, deconflicted);
			// A second failure here, of any kind including another ERROR_ALREADY_EXISTS, is not
			// retried and falls through to the throw below.
			result = _cloudFilterApi.CreatePlaceholdersV4([node], LocalPath.Parse(parentPath)).First();
		}

		// Errors from the batch call come back inside the result rather than being thrown, so they
		// must be rethrown here explicitly.
		if (result.Exception is not null)
		{
			throw result.Exception;
		}

		return Task.CompletedTask;
	}

	/// <inheritdoc />
	public Task<bool> UpdateAsync(
		FileId fileId,
		Node node,
		FileIdentityV4 identity,
		CancellationToken ct,
		Usn expectedUsn = default,
		bool dehydrate = false,
		bool markInSync = true)
	{
		// A dehydrating update needs an exclusive open; clear the READONLY attribute first
		// so that open succeeds.
		var writeAccess = dehydrate
			? DesiredAccess.Read | DesiredAccess.WriteAttributes
			: DesiredAccess.WriteAttributes;
		// FileShare.None makes the open fail while any other process holds the file, which keeps
		// content from being dropped under an open reader.
		var shareMode = dehydrate
			? FileShare.None
			: FileShare.ReadWrite | FileShare.Delete;
		// Clearing READONLY itself changes the USN, so this flag later selects the USN comparison
		// made before clearing instead of one that would always fail.
		var clearedReadOnly = false;
		var usnMatchedBeforeClear = false;
		if (dehydrate)
		{
			// This probe open asks for no data access and shares everything, so it succeeds even
			// when the exclusive open below would fail on READONLY.
			using var probeHandle = _pathProvider.OpenHandle(
				fileId,
				DesiredAccess.None,
				FileShare.ReadWrite | FileShare.Delete,
				backupSemantics: true,
				isAsync: false,
				throwOnError: true);
			if (_fileOps.GetAttributes(probeHandle).HasFlag(FileAttributesEx.ReadOnly))
			{
				usnMatchedBeforeClear = expectedUsn == Usn.Zero
					|| _fileOps.GetUsn(probeHandle).Usn == expectedUsn.Value;
				_fileOps.ClearReadOnlyAttribute(_fileOps.GetFilePathByHandle(probeHandle));
				clearedReadOnly = true;
			}
		}

		// Opened after the probe handle is disposed; the probe's sharing would otherwise block
		// FileShare.None here.
		using var handle = _pathProvider.OpenHandle(
			fileId,
			writeAccess,
			shareMode,
			backupSemantics: true,
			isAsync: false,
			throwOnError: true);

		// Skip marking in sync when the on-disk content changed since the expected USN was read.
		var usnMatches = clearedReadOnly
			? usnMatchedBeforeClear
			: expectedUsn == Usn.Zero
				|| _fileOps.GetUsn(handle).Usn == expectedUsn.Value;
		// A USN of zero means the caller had no expectation, so the update proceeds unchecked.
		var shouldUpdate = markInSync && usnMatches;

		var flags = shouldUpdate ? CfUpdateFlags.MarkInSync : CfUpdateFlags.None;
		// Dehydration is applied only alongside MarkInSync; a file that changed since the expected
		// USN keeps its content.
		if (dehydrate && shouldUpdate)
		{
			flags |= CfUpdateFlags.Dehydrate;
		}

		// Metadata is written only for items whose content is off-premises; for a hydrated file
		// the local size and times stay authoritative.
		var hasOffPremAttributes = _fileOps.GetAttributes(handle).HasFlag(FileAttributesEx.Offline);
		var shouldWriteMetadata = shouldUpdate && hasOffPremAttributes;
		_cloudFilterApi.UpdatePlaceholder(
			handle,
			new PlaceholderUpdateData<FileIdentityV4>
			{
				FileIdentity = identity,
				UpdateFlags = flags,
				FileMetadata = shouldWriteMetadata ? new CfFsMetadata
				{
					FileInfo = FileBasicInfo.Current,
					FileSize = node.Size,
				} : null,
			});
		// The result reports whether the item was marked in sync, not whether the update call ran.
		return Task.FromResult(shouldUpdate);
	}

	/// <inheritdoc />
	public Task ConvertToPlaceholderAsync(FileId fileId, Node node, FileIdentityV4 identity, CancellationToken ct, bool markInSync = true)
	{
		// FileShare.Read denies other writers for the duration of the conversion.
		using var handle = _pathProvider.OpenHandle(
			fileId,
			DesiredAccess.WriteAttributes,
			FileShare.Read,
			backupSemantics: true,
			isAsync: false,
			throwOnError: true);

		_cloudFilterApi.ConvertToPlaceholder(handle, identity, markInSync);
		return Task.CompletedTask;
	}

	/// <inheritdoc />
	public Task StripIdentityAsync(FileId fileId, CancellationToken ct)
	{
		using var handle = _pathProvider.OpenHandle(
			fileId,
			DesiredAccess.WriteAttributes,
			FileShare.ReadWrite | FileShare.Delete,
			backupSemantics: true,
			isAsync: false,
			throwOnError: true);

		// Only revert items that are actually placeholders.
		if (_cloudFilterApi.GetBasicPlaceholderInfo(handle) is not null)
		{
			// Reverting an item that is not a placeholder would fail, hence the check above.
			CfRevertPlaceholder(handle, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE)
				.ThrowOnFailure();
		}

		return Task.CompletedTask;
	}

	/// <inheritdoc />
	public void SetExcludedPinState(FileId fileId)
	{
		using var handle = _pathProvider.OpenHandle(
			fileId,
			DesiredAccess.None,
			FileShare.ReadWrite | FileShare.Delete,
			backupSemantics: true,
			isAsync: false,
			throwOnError: true);

		// Recursion applies the exclusion to every descendant of a directory, not just the item
		// itself.
		CfSetPinState(
			handle,
			CF_PIN_STATE.CF_PIN_STATE_EXCLUDED,
			CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE);
	}

	/// <inheritdoc />
	public Usn ClearExcludedPinState(FileId fileId)
	{
		using var handle = _pathProvider.OpenHandle(
			fileId,
			DesiredAccess.None,
			FileShare.ReadWrite | FileShare.Delete,
			backupSemantics: true,
			isAsync: false,
			throwOnError: true);

		CfSetPinState(handle, CF_PIN_STATE.CF_PIN_STATE_INHERIT, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_NONE);
		// The USN is read after the pin change so callers can recognise this change in the journal
		// as their own.
		return (Usn)_fileOps.GetUsn(handle).Usn;
	}

	/// <inheritdoc />
	public void SetPinState(FileId fileId, FilePinState pinState)
	{
		using var handle = _pathProvider.OpenHandle(
			fileId,
			DesiredAccess.None,
			FileShare.ReadWrite | FileShare.Delete,
			backupSemantics: true,
			isAsync: false,
			throwOnError: true);

		_cloudFilterApi.SetPinState(handle, pinState, FilePinFlags.None);
	}

	/// <summary>
	/// Is there an on-disk item at <paramref name="path"/> that is already a placeholder for
	/// this node? Distinguishes the node's own placeholder from a colliding item that must be
	/// moved aside.
	/// </summary>
	private bool IsExistingPlaceholderForSameNode(string path, System.Guid nodeId)
	{
		try
		{
			// A missing item returns false so the caller takes the collider path and its create
			// retry.
			if (!_fileOps.ValidItemExists(path))
			{
				return false;
			}

			var existingFileId = _fileOps.GetFileId(path);
			using var existingHandle = _pathProvider.OpenHandle(
				existingFileId,
				DesiredAccess.None,
				FileShare.ReadWrite | FileShare.Delete,
				backupSemantics: true,
				isAsync: false,
				throwOnError: true);
			var placeholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(existingHandle);
			// Matching is by node ID only; a placeholder for another node at this path is treated
			// as a collider.
			return placeholderInfo is not null && placeholderInfo.FileIdentity.NodeId == nodeId;
		}
		catch (Exception ex) when (
			ex is FileNotFoundException or DirectoryNotFoundException or IOException or UnauthorizedAccessException)
		{
			_logger.LogInformation(
				ex,
				"Failed to check existing placeholder for node {NodeId}, treating as collider",
				nodeId);
			// Any IO failure while checking errs toward moving the item aside, which keeps its
			// data rather than overwriting it.
			return false;
		}
	}
}
