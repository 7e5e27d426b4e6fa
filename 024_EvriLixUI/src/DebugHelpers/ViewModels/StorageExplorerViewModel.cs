/*
 * Builds two trees for debugging and shows them side by side: a local tree read from folders on
 * disk under the sync root, and a remote tree of journal nodes. It also shows details for the
 * selected item and manages sharing for the selected remote node. Refresh builds both trees at the
 * same time, as immutable model records, and ApplyTrees turns them into view models on the UI
 * thread. Selecting an item updates SelectedDetail, guarded by a shared version counter, and
 * selecting a remote item resets the share context, which starts a cancellable user-list load. The
 * parameterless constructor fills sample data and leaves every service null.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Logger;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.UI.Core;

namespace EvriLix.UI.DebugHelpers.ViewModels;

#pragma warning disable MVVMTK0045

public partial class StorageExplorerViewModel : BaseViewModel
{
	/// <summary>
	/// Shared by both dump commands: output is indented, and enums are written by name rather than
	/// by number.
	/// </summary>
	private static readonly System.Text.Json.JsonSerializerOptions SerializerOptions = new() { WriteIndented = true, Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };

	/// <summary>
	/// The services are nullable only because the design constructor leaves them null. Runtime
	/// paths dereference them with !, so they rely on the service constructor having been used.
	/// </summary>
	private readonly ISyncRootPathProvider? _pathProvider;
	private readonly IFileOperationWrapper? _fileOperationWrapper;
	private readonly ICloudFilterApiV4? _cloudFilterApi;
	private readonly IRalveRiaJournalInfo? _journalInfo;
	private readonly IRalveRiaJournalNodeOperations? _nodeOperations;
	private readonly IRalveRiaShareOperations? _shareOperations;
	private readonly ICurrentUserProvider? _currentUserProvider;
	private readonly IIdentitiesMappingService? _identityMappingService;
	private readonly IExceptionHandler<StorageExplorerViewModel>? _exceptionHandler;
	private readonly ILogger<StorageExplorerViewModel>? _logger;

	/// <summary>
	/// Gives one brush per journal id, so every node of a journal gets the same colour. Nothing
	/// shown here clears this cache, so colours stay stable across refreshes. It is read and
	/// written only under _journalBrushLock.
	/// </summary>
	private readonly Dictionary<Guid, SolidColorBrush> _journalBrushes = new();
	private readonly object _journalBrushLock = new();
	/// <summary>
	/// Maps identity ids to emails and is filled by LoadSharingAsync. TryAdd keeps the first email
	/// seen for an identity, and entries are never removed here.
	/// </summary>
	private readonly Dictionary<Guid, string> _cachedEmailMapping = new();

	/// <summary>
	/// Holds the refresh that is currently running. PrepareCancellation cancels it and puts the new
	/// one in its place; the Refresh that created a source clears this field only if it still holds
	/// that source.
	/// </summary>
	private CancellationTokenSource? _refreshCancellation;
	/// <summary>
	/// Bumped on every local or remote selection. An async detail load writes SelectedDetail only
	/// if the value it captured is still current, so a slow load from an earlier selection is
	/// dropped.
	/// </summary>
	private int _detailVersion;
	/// <summary>
	/// Each new share load cancels the previous one through this source, so only the latest load
	/// publishes users.
	/// </summary>
	private CancellationTokenSource? _shareLoadCancellation;
	/// <summary>
	/// The remote node whose sharing is shown. The share commands read it instead of
	/// SelectedRemoteItem.
	/// </summary>
	private RemoteTreeItemViewModel? _currentShareNode;
	/// <summary>
	/// The journal whose users are listed: the mounted-root journal if the node has one, otherwise
	/// the node's own journal.
	/// </summary>
	private Guid? _shareJournalId;
	/// <summary>
	/// Static counters for sample data. Interlocked.Increment returns the new value, so the first
	/// sample entry gets id 2 and the first sample node gets sequence 2.
	/// </summary>
	private static long _designFileId = 1;
	private static long _designSequence = 1;

	public ObservableCollection<LocalTreeItemViewModel> LocalRoots { get; } = new();

	public ObservableCollection<RemoteTreeItemViewModel> RemoteRoots { get; } = new();

	public ObservableCollection<ShareUserViewModel> ShareUsers { get; } = new();

	/// <summary>
	/// The values offered by a permission picker in the view.
	/// </summary>
	public Array PermissionsValues { get; } = Enum.GetValues(typeof(Permissions));

	[ObservableProperty]
	private bool _isBusy;

	[ObservableProperty]
	private string _status = "Idle";

	[ObservableProperty]
	private LocalTreeItemViewModel? _selectedLocalItem;

	[ObservableProperty]
	private RemoteTreeItemViewModel? _selectedRemoteItem;

	[ObservableProperty]
	private StorageExplorerDetail? _selectedDetail;

	[ObservableProperty]
	private ShareUserViewModel? _selectedShareUser;

	[ObservableProperty]
	private string _shareStatus = "Select a remote node to view sharing information";

	[ObservableProperty]
	private bool _shareIsBusy;

	[ObservableProperty]
	private string _currentUserAccess = "Unknown";

	[ObservableProperty]
	private string _newShareEmail = "";

	[ObservableProperty]
	private Permissions _newSharePermission = Permissions.Viewing;

	[ObservableProperty]
	private bool _canCreateShare;

	[ObservableProperty]
	private bool _shareSectionEnabled;

	/// <summary>
	/// Design-time constructor: no services are wired, so only the sample data is usable.
	/// </summary>
	public StorageExplorerViewModel()
	{
		_pathProvider = null;
		_fileOperationWrapper = null;
		_cloudFilterApi = null;
		_journalInfo = null;
		_nodeOperations = null;
		_shareOperations = null;
		_currentUserProvider = null;
		_identityMappingService = null;
		_exceptionHandler = null;
		_logger = null;
		// Sets the backing field directly, so no change notification is raised during
		// construction.
		_shareSectionEnabled = false;

		PopulateDesignData();
	}

	/// <summary>
	/// Runtime constructor. It loads nothing, so both trees stay empty until Refresh runs.
	/// </summary>
	public StorageExplorerViewModel(ISyncRootPathProvider pathProvider,
		IFileOperationWrapper fileOperationWrapper,
		ICloudFilterApiV4 cloudFilterApi,
		IRalveRiaJournalInfo journalInfo,
		IRalveRiaJournalNodeOperations nodeOperations,
		IRalveRiaShareOperations shareOperations,
		ICurrentUserProvider currentUserProvider,
		IIdentitiesMappingService identityMappingService,
		IExceptionHandler<StorageExplorerViewModel> exceptionHandler,
		ILogger<StorageExplorerViewModel> logger)
	{
		_pathProvider = pathProvider;
		_fileOperationWrapper = fileOperationWrapper;
		_cloudFilterApi = cloudFilterApi;
		_journalInfo = journalInfo;
		_nodeOperations = nodeOperations;
		_shareOperations = shareOperations;
		_currentUserProvider = currentUserProvider;
		_identityMappingService = identityMappingService;
		_exceptionHandler = exceptionHandler;
		_logger = logger;
		_shareSectionEnabled = true;
	}

	/// <summary>
	/// Builds sample trees and sends them through the same ApplyTrees path a real refresh uses. The
	/// three journal ids give three distinct brushes. "Shared Vault" carries a mounted-root
	/// reference to the "Marketing Vault" journal, and remoteMounted sits under it flagged as a
	/// mounted root.
	/// </summary>
	private void PopulateDesignData()
	{
		var localModels = new[]
		{
			new LocalTreeItemModel(CreateEntry("My Files", isDirectory: true, length: 0), @"C:\EvriLix\My Files", new[]
			{
				new LocalTreeItemModel(CreateEntry("Work", isDirectory: true, length: 0), @"C:\EvriLix\My Files\Work", new[]
				{
					new LocalTreeItemModel(CreateEntry("Roadmap.docx", isDirectory: false, length: 24 * 1024), @"C:\EvriLix\My Files\Work\Roadmap.docx", Array.Empty<LocalTreeItemModel>()),
					new LocalTreeItemModel(CreateEntry("Sprint Notes.txt", isDirectory: false, length: 4 * 1024), @"C:\EvriLix\My Files\Work\Sprint Notes.txt", Array.Empty<LocalTreeItemModel>()),
				}),
				new LocalTreeItemModel(CreateEntry("Personal", isDirectory: true, length: 0), @"C:\EvriLix\My Files\Personal", new[]
				{
					new LocalTreeItemModel(CreateEntry("Photos", isDirectory: true, length: 0), @"C:\EvriLix\My Files\Personal\Photos", Array.Empty<LocalTreeItemModel>()),
					new LocalTreeItemModel(CreateEntry("Budget.xlsx", isDirectory: false, length: 8 * 1024), @"C:\EvriLix\My Files\Personal\Budget.xlsx", Array.Empty<LocalTreeItemModel>()),
				}),
			}),
			new LocalTreeItemModel(CreateEntry("Shared with me", isDirectory: true, length: 0), @"C:\EvriLix\Shared with me", new[]
			{
				new LocalTreeItemModel(CreateEntry("Contracts", isDirectory: true, length: 0), @"C:\EvriLix\Shared with me\Contracts", Array.Empty<LocalTreeItemModel>()),
			}),
		};

		var rootJournalId = Guid.NewGuid();
		var sharedJournalId = Guid.NewGuid();
		var mountedJournalId = Guid.NewGuid();

		var remoteMounted = new RemoteTreeItemModel(CreateNode("Marketing Vault", NodeType.Directory, mountedJournalId), new[]
		{
			new RemoteTreeItemModel(CreateNode("Launch Plan.pdf", NodeType.File, mountedJournalId), Array.Empty<RemoteTreeItemModel>(), IsMountedRoot: false),
			new RemoteTreeItemModel(CreateNode("Assets", NodeType.Directory, mountedJournalId), Array.Empty<RemoteTreeItemModel>(), IsMountedRoot: false),
		}, IsMountedRoot: true);

		var remoteModels = new[]
		{
			new RemoteTreeItemModel(CreateNode("My Files", NodeType.Directory, rootJournalId), new[]
			{
				new RemoteTreeItemModel(CreateNode("Projects", NodeType.Directory, rootJournalId), new[]
				{
					new RemoteTreeItemModel(CreateNode("App Prototype.fig", NodeType.File, rootJournalId), Array.Empty<RemoteTreeItemModel>(), IsMountedRoot: false),
					new RemoteTreeItemModel(CreateNode("Meeting Recording.mp4", NodeType.File, rootJournalId), Array.Empty<RemoteTreeItemModel>(), IsMountedRoot: false),
				}, IsMountedRoot: false),
				new RemoteTreeItemModel(CreateNode("Shared Vault", NodeType.Directory, rootJournalId, mountedJournalId), new[]
				{
					remoteMounted,
				}, IsMountedRoot: false),
			}, IsMountedRoot: false),
			new RemoteTreeItemModel(CreateNode("Shared with me", NodeType.Directory, sharedJournalId), new[]
			{
				new RemoteTreeItemModel(CreateNode("Invoices", NodeType.Directory, sharedJournalId), Array.Empty<RemoteTreeItemModel>(), IsMountedRoot: false),
			}, IsMountedRoot: false),
		};

		// ApplyTrees clears every selection, so the sample selections below have to be set after
		// this call.
		ApplyTrees(localModels, remoteModels);

		// Selects the first child of the first root: "Work" locally and "Projects" remotely.
		SelectedLocalItem = LocalRoots.FirstOrDefault()?.Children.FirstOrDefault();
		SelectedRemoteItem = RemoteRoots.FirstOrDefault()?.Children.FirstOrDefault();
		if (SelectedRemoteItem is not null)
		{
			// Sets the detail explicitly, building it from the selected sample node.
			SelectedDetail = StorageExplorerDetail.CreateForNode(SelectedRemoteItem);
		}
		ShareSectionEnabled = true;
		ShareStatus = "Design sharing info";
		CanCreateShare = false;
		// Added after the remote selection because the selection handler calls UpdateShareContext,
		// which clears ShareUsers.
		ShareUsers.Add(new ShareUserViewModel(Guid.NewGuid(), "your@user.example", Permissions.Admin, isCurrentUser: true));
		ShareUsers.Add(new ShareUserViewModel(Guid.NewGuid(), "other@user.example", Permissions.Editing, isCurrentUser: false));
		ShareUsers.Add(new ShareUserViewModel(Guid.NewGuid(), "another@user.example", Permissions.Viewing, isCurrentUser: false));
		CurrentUserAccess = "Owner";
		NewShareEmail = Guid.NewGuid().ToString();
	}

	/// <summary>
	/// Runs only while not busy. Both trees are rebuilt from scratch, and a new call cancels the
	/// token of any refresh still running.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanRefresh))]
	private async Task Refresh()
	{
		var cts = PrepareCancellation();
		var token = cts.Token;

		try
		{
			IsBusy = true;
			// When the journal is locked the remote tree comes back empty, so the status says so.
			Status = _journalInfo!.IsUnlocked ? "Loading" : "Loading (remote locked)";
			_logger!.LogInformation("Storage explorer refresh started");

			// Local enumeration is synchronous file I/O, so it runs on the thread pool. The remote
			// build starts right away, so both run at the same time.
			var localTask = Task.Run(() => BuildLocalRoots(token), token);
			var remoteTask = BuildRemoteRootsAsync(token);

			// ConfigureAwait(true) brings the method back to the UI thread, because ApplyTrees
			// changes the collections bound to the view.
			var localModels = await localTask.ConfigureAwait(true);
			var remoteModels = await remoteTask.ConfigureAwait(true);

			ApplyTrees(localModels, remoteModels);
			Status = _journalInfo.IsUnlocked ? "Loaded" : "Loaded (remote locked)";
			_logger.LogInformation("Storage explorer refresh finished");
		}
		catch (OperationCanceledException)
		{
			// Cancellation by a newer refresh is not treated as a failure.
			Status = "Cancelled";
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, "Failed refreshing storage explorer");
			Status = "Failed";
		}
		finally
		{
			// A newer refresh may already have replaced the field. Clearing it only when it still
			// holds this source keeps the newer one cancellable.
			if (ReferenceEquals(_refreshCancellation, cts))
			{
				_refreshCancellation = null;
			}

			// Cancelling the finished source stops any work still watching its token before the
			// source is disposed.
			await cts.CancelAsync();
			cts.Dispose();
			IsBusy = false;
		}
	}

	/// <summary>
	/// Serializes the whole local tree, logs it and copies it to the clipboard. ToLocalExportNode
	/// opens a handle for every node, so the time this takes grows with the size of the tree. Does
	/// nothing when the tree is empty.
	/// </summary>
	[RelayCommand]
	private void DumpLocalTree()
	{
		if (LocalRoots.Count == 0)
		{
			return;
		}

		try
		{
			var payload = System.Text.Json.JsonSerializer.Serialize(LocalRoots.Select(ToLocalExportNode), SerializerOptions);
			_logger!.LogInformation("Local tree dump:\n{Dump}", payload);
			Clipboard.SetText(payload);
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, "Failed exporting local tree");
		}
	}

	/// <summary>
	/// Same as the local dump, but it uses only the node data already held in memory.
	/// </summary>
	[RelayCommand]
	private void DumpRemoteTree()
	{
		if (RemoteRoots.Count == 0)
		{
			return;
		}

		try
		{
			var payload = System.Text.Json.JsonSerializer.Serialize(RemoteRoots.Select(ToRemoteExportNode), SerializerOptions);
			_logger!.LogInformation("Remote tree dump:\n{Dump}", payload);
			Clipboard.SetText(payload);
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, "Failed exporting remote tree");
		}
	}

	private bool CanRefresh() => !IsBusy;

	/// <summary>
	/// Re-checks CanRefresh so the Refresh command is disabled while a refresh is running.
	/// </summary>
	partial void OnIsBusyChanged(bool value)
	{
		RefreshCommand.NotifyCanExecuteChanged();
	}

	/// <summary>
	/// A null selection returns early and keeps the current detail. The counter is shared with
	/// remote selection, so picking a remote node after a local one drops the local load still in
	/// flight.
	/// </summary>
	partial void OnSelectedLocalItemChanged(LocalTreeItemViewModel? value)
	{
		if (value is null)
		{
			return;
		}

		var version = Interlocked.Increment(ref _detailVersion);
		_ = LoadLocalDetailAsync(value, version);
	}

	partial void OnSelectedRemoteItemChanged(RemoteTreeItemViewModel? value)
	{
		if (value is null)
		{
			SelectedDetail = null;
			UpdateShareContext(null);
			return;
		}

		var version = Interlocked.Increment(ref _detailVersion);
		// Built synchronously on the UI thread. Bumping the version is what stops a pending local
		// load from overwriting this detail.
		var detail = StorageExplorerDetail.CreateForNode(value);
		if (version == _detailVersion)
		{
			SelectedDetail = detail;
		}

		UpdateShareContext(value);
	}

	/// <summary>
	/// The previous source is cancelled but not disposed here; the Refresh that created it disposes
	/// it in its finally block.
	/// </summary>
	private CancellationTokenSource PrepareCancellation()
	{
		var materialized = new CancellationTokenSource();
		_refreshCancellation?.Cancel();
		_refreshCancellation = materialized;
		return materialized;
	}

	/// <summary>
	/// Builds the view models recursively. It clears the selections so the detail and share panes
	/// don't refer to view models that were discarded.
	/// </summary>
	private void ApplyTrees(IReadOnlyList<LocalTreeItemModel> localModels, IReadOnlyList<RemoteTreeItemModel> remoteModels)
	{
		LocalRoots.Clear();
		foreach (var model in localModels)
		{
			LocalRoots.Add(CreateLocalViewModel(model));
		}

		RemoteRoots.Clear();
		foreach (var model in remoteModels)
		{
			RemoteRoots.Add(CreateRemoteViewModel(model));
		}

		SelectedLocalItem = null;
		SelectedRemoteItem = null;
		SelectedDetail = null;
		// Called explicitly because setting SelectedRemoteItem to null calls its handler only when
		// the value actually changes.
		UpdateShareContext(null);
	}

	/// <summary>
	/// Opens each path with desired access 0 and sharing that includes delete, then reads the
	/// placeholder state from the handle. If that fails, the exception message goes into
	/// PlaceholderError and the export carries on with the next node.
	/// </summary>
	private LocalExportNode ToLocalExportNode(LocalTreeItemViewModel item)
	{
		StandardPlaceholderInfo<FileIdentityV4>? placeholderInfo = null;
		string? placeholderError = null;

		try
		{
			using var handle = _fileOperationWrapper!.OpenHandle(
				item.FullPath,
				(EvriLix.Shared.Data.DesiredAccess)0,
				FileShare.ReadWrite | FileShare.Delete);

			placeholderInfo = _cloudFilterApi!.GetStandardPlaceholderInfo(handle);
		}
		catch (Exception ex)
		{
			placeholderError = ex.Message;
		}

		var placeholder = placeholderInfo is null
			? null
			: new LocalExportPlaceholder(
				placeholderInfo.PinState.ToString(),
				placeholderInfo.InSyncState.ToString(),
				$"NodeId={placeholderInfo.FileIdentity.NodeId}, JournalId={placeholderInfo.FileIdentity.JournalId}, Seq={placeholderInfo.FileIdentity.Sequence}, MountedRootJournalId={placeholderInfo.FileIdentity.MountedRootJournalId}, MountedRootSeq={placeholderInfo.FileIdentity.MountedRootSequence}",
				placeholderInfo.OnDiskDataSize,
				placeholderInfo.ValidatedDataSize,
				placeholderInfo.ModifiedDataSize);

		return new LocalExportNode(
			item.Name,
			item.FullPath,
			item.Entry.FileId.ToString(),
			item.Entry.Attributes.ToString(),
			item.Entry.Length,
			$"0x{item.Entry.ReparsePointTag:X8}",
			item.IsDirectory,
			placeholder,
			placeholderError,
			item.Children.Select(ToLocalExportNode).ToArray());
	}

	/// <summary>
	/// Static, because it reads only in-memory node data. Optional parts that are absent become
	/// null, not empty strings.
	/// </summary>
	private static RemoteExportNode ToRemoteExportNode(RemoteTreeItemViewModel item)
	{
		var node = item.Node;
		return new RemoteExportNode(
			node.Name,
			node.NodeId,
			node.NodeType,
			$"JournalId={node.Reference.JournalId}, Seq={node.Reference.Sequence}",
			node.Size,
			node.ModTime,
			node.HasThumbnail,
			node.LocalNodeInfo is LocalNodeInfo localInfo ? $"FileId={localInfo.FileId}" : null,
			node.MountedRoot is { } mountedRoot ? $"JournalId={mountedRoot.JournalId}, Seq={mountedRoot.Sequence}" : null,
			item.MarkedReference is { } markedRef ? $"JournalId={markedRef.JournalId}, Seq={markedRef.Sequence}" : null,
			item.Children.Select(ToRemoteExportNode).ToArray());
	}

	private LocalTreeItemViewModel CreateLocalViewModel(LocalTreeItemModel model)
	{
		return new LocalTreeItemViewModel(model.Entry,
			model.FullPath,
			model.Children.Select(CreateLocalViewModel),
			exception: null);
	}

	/// <summary>
	/// The brush is picked by the node's own journal, so nodes inside a mounted journal are
	/// coloured differently from their parent journal.
	/// </summary>
	private RemoteTreeItemViewModel CreateRemoteViewModel(RemoteTreeItemModel model)
	{
		return new RemoteTreeItemViewModel(model.Node,
			model.Children.Select(CreateRemoteViewModel),
			GetJournalBrush(model.Node.Reference.JournalId),
			model.IsMountedRoot,
			model.MarkedReference,
			model.Exception);
	}

	/// <summary>
	/// Copies the selected detail as one "Name: Value" line per property. Does nothing when there
	/// is no detail.
	/// </summary>
	[RelayCommand]
	private void CopyDetailToClipboard()
	{
		if (SelectedDetail is null)
		{
			return;
		}

		try
		{
			var text = string.Join(Environment.NewLine, SelectedDetail.Properties.Select(p => p.Name + ": " + p.Value));
			Clipboard.SetText(text);
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, "Failed copying detail to clipboard");
		}
	}

	[RelayCommand]
	private void ReloadSharing()
	{
		TriggerShareReload();
	}

	/// <summary>
	/// Turns the node into a mount, then runs a full Refresh so the tree shows the new mounted
	/// root. Refresh clears the selection, which also resets the share pane.
	/// </summary>
	[RelayCommand]
	private async Task ShareSelectedNode()
	{
		if (_currentShareNode is null)
		{
			return;
		}

		try
		{
			ShareIsBusy = true;
			ShareStatus = "Sharing node...";
			await _shareOperations!.TransformIntoMount(_currentShareNode.Node.Reference).Operation().ConfigureAwait(true);
			ShareStatus = "Node shared, refreshing tree...";
			await Refresh().ConfigureAwait(true);
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, "Failed to share node");
			ShareStatus = "Failed to share node";
		}
		finally
		{
			ShareIsBusy = false;
		}
	}

	/// <summary>
	/// Sends the permission currently held by the user row, which the view edits. Only nodes that
	/// have a mounted root can have their access changed.
	/// </summary>
	[RelayCommand]
	private async Task UpdateShareUser(ShareUserViewModel? user)
	{
		if (user is null)
		{
			return;
		}

		if (_currentShareNode == null)
		{
			ShareStatus = "No node selected";
			return;
		}

		if (_currentShareNode?.Node.MountedRoot is not { } mountedRootRef)
		{
			ShareStatus = "Selected node does not have mounted root";
			return;
		}

		try
		{
			ShareIsBusy = true;
			ShareStatus = $"Updating {user.IdentityDisplay}...";
			await _shareOperations!.ChangeAccess(_currentShareNode.Node.Reference, mountedRootRef, user.IdentityId, user.Permissions).Operation().ConfigureAwait(true);
			ShareStatus = $"Updated {user.IdentityDisplay}";
			TriggerShareReload();
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, "Failed to update access");
			ShareStatus = "Failed to update access";
		}
		finally
		{
			ShareIsBusy = false;
		}
	}

	/// <summary>
	/// Maps the typed email to an identity first. If the mapping result is empty, First() throws,
	/// and the error is reported through the catch as a failed add.
	/// </summary>
	[RelayCommand]
	private async Task ShareWithIdentity()
	{
		if (_currentShareNode == null)
		{
			ShareStatus = "No node selected";
			return;
		}

		if (_currentShareNode?.Node.MountedRoot is not { } mountedRootRef)
		{
			ShareStatus = "Selected node does not have mounted root";
			return;
		}

		if (string.IsNullOrEmpty(NewShareEmail))
		{
			ShareStatus = "Enter sharee email";
			return;
		}

		try
		{
			var mapResult = await _identityMappingService!.MapIdentitiesByEmails(new[] { NewShareEmail });
			var identityId = mapResult.First().Value;

			ShareIsBusy = true;
			ShareStatus = "Applying access change...";
			await _shareOperations!.ChangeAccess(_currentShareNode.Node.Reference, mountedRootRef, identityId, NewSharePermission).Operation().ConfigureAwait(true);
			ShareStatus = "Access updated";
			// The input is cleared only after the access change succeeds.
			NewShareEmail = "";
			TriggerShareReload();
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, "Failed to add access");
			ShareStatus = "Failed to add access";
		}
		finally
		{
			ShareIsBusy = false;
		}
	}

	/// <summary>
	/// Resets the share pane for a new node. Example: "Shared Vault" has a mounted root, so users
	/// are listed from the mounted journal and CanCreateShare is false; "Projects" has none, so its
	/// own journal is used and CanCreateShare is true.
	/// </summary>
	private void UpdateShareContext(RemoteTreeItemViewModel? item)
	{
		_shareLoadCancellation?.Cancel();
		ShareUsers.Clear();
		CurrentUserAccess = "Unknown";
		_currentShareNode = item;
		_shareJournalId = item?.Node.MountedRoot?.JournalId ?? item?.Node.Reference.JournalId;
		CanCreateShare = item?.Node is not null && item.Node.MountedRoot is null;

		if (item is null)
		{
			ShareStatus = "Select a remote node to view sharing info";
			return;
		}

		TriggerShareReload();
	}

	/// <summary>
	/// Cancels any earlier load and starts a new one without awaiting it; LoadSharingAsync handles
	/// its own errors. Does nothing when no node or journal is set.
	/// </summary>
	private void TriggerShareReload()
	{
		if (_currentShareNode is null || _shareJournalId is null)
		{
			return;
		}

		_shareLoadCancellation?.Cancel();

		var cts = new CancellationTokenSource();
		_shareLoadCancellation = cts;

		_ = LoadSharingAsync(cts.Token);
	}

	/// <summary>
	/// Resolves emails, then rebuilds ShareUsers. The cancellation check after the awaits stops a
	/// load for an earlier node from replacing the list for a newer one.
	/// </summary>
	private async Task LoadSharingAsync(CancellationToken token)
	{
		if (_shareJournalId is null)
		{
			return;
		}

		try
		{
			ShareIsBusy = true;
			ShareStatus = "Loading sharing info...";
			var users = await _shareOperations!.ListUsers(_shareJournalId.Value).ConfigureAwait(true);

			// If even one user is uncached, all ids are sent. Example: with 3 users and 2 cached,
			// all 3 are mapped, and TryAdd keeps the 2 existing entries.
			if (users.Any(u => !_cachedEmailMapping.Keys.Contains(u.IdentityId)))
			{
				var mappedEmails = await _identityMappingService!.MapUserIdentitiesToEmails(users.Select(u => u.IdentityId).ToArray(), token);
				foreach (var (identity, email) in mappedEmails)
				{
					_cachedEmailMapping.TryAdd(identity, email);
				}
			}

			if (token.IsCancellationRequested)
			{
				return;
			}

			ShareUsers.Clear();

			var currentIdentity = _currentUserProvider!.User?.Uuid;

			// Sorting on the bool in descending order puts the current user first; the rest follow
			// by identity id.
			var ordered = users
				.OrderByDescending(u => currentIdentity.HasValue && u.IdentityId == currentIdentity.Value)
				.ThenBy(u => u.IdentityId);

			var hasCurrentUser = false;

			foreach (var user in ordered)
			{
				var isCurrentUser = currentIdentity.HasValue && user.IdentityId == currentIdentity.Value;
				if (isCurrentUser)
				{
					CurrentUserAccess = user.Permissions.ToString();
					hasCurrentUser = true;
				}

				// An identity with no mapped email is shown with a fallback text, and the current
				// user gets a "(You)" suffix.
				ShareUsers.Add(new ShareUserViewModel(user.IdentityId, _cachedEmailMapping.GetValueOrDefault(user.IdentityId, "unable to map") + (isCurrentUser ? " (You)" : ""), user.Permissions, isCurrentUser));
			}

			// If the current user isn't in the list, access is shown as "No access".
			if (!hasCurrentUser)
			{
				CurrentUserAccess = "No access";
			}

			ShareStatus = $"Loaded {ShareUsers.Count} users";
		}
		catch (Exception ex)
		{
			if (!token.IsCancellationRequested)
			{
				_exceptionHandler!.HandleAsWarning(ex, "Failed to load sharing info");
				ShareStatus = "Failed to load sharing info";
			}
		}
		finally
		{
			// A cancelled load leaves ShareIsBusy alone, because the newer load that cancelled it
			// now owns that flag.
			if (!token.IsCancellationRequested)
			{
				ShareIsBusy = false;
			}
		}
	}

	/// <summary>
	/// Guid.Empty, the journal used by FailedNode, always gets gray. Any other journal gets its
	/// cached brush, or a new brush chosen to differ from the colours already in use.
	/// </summary>
	private Brush GetJournalBrush(Guid journalId)
	{
		if (journalId == Guid.Empty)
		{
			return Brushes.Gray;
		}

		lock (_journalBrushLock)
		{
			if (_journalBrushes.TryGetValue(journalId, out var brush))
			{
				return brush;
			}

			var created = Helpers.RandomColorsHelper.CreateDistinctBrush(_journalBrushes.Values.Select(b => b.Color).ToArray());
			_journalBrushes[journalId] = created;
			return created;
		}
	}

	/// <summary>
	/// Sample entry whose FileId comes from the shared counter, so no two sample entries share an
	/// id.
	/// </summary>
	private static FileSystemEntry CreateEntry(string name, bool isDirectory, long length)
	{
		return new FileSystemEntry
		{
			Name = name,
			Attributes = isDirectory ? EvriLix.Shared.Data.Enums.FileSystem.FileAttributesEx.Directory : EvriLix.Shared.Data.Enums.FileSystem.FileAttributesEx.Normal,
			Length = length,
			FileId = (FileId)Interlocked.Increment(ref _designFileId),
			ReparsePointTag = 0,
		};
	}

	/// <summary>
	/// Sample node: files get 2048 bytes and a thumbnail. A mounted-root reference, when given,
	/// always uses sequence 1.
	/// </summary>
	private static Node CreateNode(string name, NodeType type, Guid journalId, Guid? mountedRootJournalId = null)
	{
		var node = new Node
		{
			Reference = new NodeReference(journalId, Interlocked.Increment(ref _designSequence)),
			NodeId = Guid.NewGuid(),
			Name = name,
			Size = type == NodeType.File ? 2048 : 0,
			HasThumbnail = type == NodeType.File,
			NodeType = type,
			ModTime = DateTimeOffset.UtcNow,
			LocalNodeInfo = null,
			MountedRoot = mountedRootJournalId is not null
				? new NodeReference(mountedRootJournalId.Value, 1)
				: null,
		};

		return node;
	}

	/// <summary>
	/// Placeholder node for a listing that failed. Its name holds the full exception text, and its
	/// Guid.Empty journal makes it gray.
	/// </summary>
	private static Node FailedNode(Exception ex) =>
		new()
		{
			Reference = new NodeReference(Guid.Empty, 0),
			NodeId = Guid.Empty,
			Name = ex.ToString(),
			Size = 0,
			HasThumbnail = false,
			NodeType = NodeType.File,
			ModTime = default,
			LocalNodeInfo = null,
		};

	private static RemoteTreeItemModel GetFailedChild(Exception ex) => new(FailedNode(ex), Array.Empty<RemoteTreeItemModel>(), IsMountedRoot: false);

	/// <summary>
	/// Runs on the thread pool. Only two fixed folders under the sync root are tried, and any that
	/// can't be built are left out. The drive handle is shared with the child enumeration and
	/// disposed when this method returns.
	/// </summary>
	private IReadOnlyList<LocalTreeItemModel> BuildLocalRoots(CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		var syncRootPath = _pathProvider!.GetRootPath();

		using var driveHandle = _pathProvider.GetSyncRootDriveHandle();

		var candidates = new[]
		{
			CreateLocalRoot(Path.Combine(syncRootPath, "My Files"), driveHandle, token),
			CreateLocalRoot(Path.Combine(syncRootPath, "Shared with me (Coming soon)"), driveHandle, token),
		};

		return candidates.Where(x => x != null).Select(x => x!).ToArray();
	}

	/// <summary>
	/// Returns null when the directory is missing or can't be opened. If opening succeeds but
	/// enumerating the children fails, the root is kept, and the error is stored on the model with
	/// no children.
	/// </summary>
	private LocalTreeItemModel? CreateLocalRoot(string path, SafeHandleReference driveHandle, CancellationToken token)
	{
		if (!_fileOperationWrapper!.DirectoryExists(path))
		{
			return null;
		}

		try
		{
			using var handle = _fileOperationWrapper.OpenHandle(path, (EvriLix.Shared.Data.DesiredAccess)0, FileShare.Read | FileShare.Write | FileShare.Delete, false);

			var info = _fileOperationWrapper.GetHandleInfo(handle);
			var entry = info.ToFileSystemEntry();
			// The name is taken from the last segment of the path, for example "My Files".
			entry.Name = Path.GetFileName(path);

			IReadOnlyList<LocalTreeItemModel> children = Array.Empty<LocalTreeItemModel>();
			Exception? exception = null;
			try
			{
				children = BuildLocalChildren(entry.FileId, path, driveHandle, token);
			}
			catch (Exception ex)
			{
				exception = ex;
			}

			return new LocalTreeItemModel(entry, path, children, exception);
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, $"Failed enumerating `{path}`");
			return null;
		}
	}

	/// <summary>
	/// Returns no roots while the journal is locked. The root and shared-root nodes are each looked
	/// up with their journal id passed as both arguments, and any that isn't found is skipped.
	/// </summary>
	private async Task<IReadOnlyList<RemoteTreeItemModel>> BuildRemoteRootsAsync(CancellationToken token)
	{
		token.ThrowIfCancellationRequested();

		if (!_journalInfo!.IsUnlocked)
		{
			return Array.Empty<RemoteTreeItemModel>();
		}

		var roots = new List<RemoteTreeItemModel>();

		var rootNode = await _nodeOperations!.FindNodeRaw(_journalInfo.RootJournalId, _journalInfo.RootJournalId).ConfigureAwait(false);
		if (rootNode is not null)
		{
			roots.Add(await BuildRemoteNodeAsync(rootNode, token).ConfigureAwait(false));
		}

		var sharedNode = await _nodeOperations.FindNodeRaw(_journalInfo.SharedRootJournalId, _journalInfo.SharedRootJournalId).ConfigureAwait(false);
		if (sharedNode is not null)
		{
			roots.Add(await BuildRemoteNodeAsync(sharedNode, token).ConfigureAwait(false));
		}

		return roots;
	}

	/// <summary>
	/// Walks the tree depth-first, awaiting one child at a time, with children sorted by name
	/// ignoring case. A directory with a mounted root lists the nodes of the mounted journal
	/// instead of its own. A listing failure is logged and added as one failed child.
	/// </summary>
	private async Task<RemoteTreeItemModel> BuildRemoteNodeAsync(Node node, CancellationToken token, bool isMountedRoot = false)
	{
		token.ThrowIfCancellationRequested();

		var markedNode = await _nodeOperations!.FindMarkedNode(node).ConfigureAwait(false);
		var children = new List<RemoteTreeItemModel>();

		if (node.NodeType == NodeType.Directory)
		{
			try
			{
				if (node.MountedRoot is not null)
				{
					var mountedChildren = await _nodeOperations.ListNodesRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId).ConfigureAwait(false);
					foreach (var childNode in mountedChildren.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase))
					{
						children.Add(await BuildRemoteNodeAsync(childNode, token).ConfigureAwait(false));
					}

					return new RemoteTreeItemModel(node, children, isMountedRoot, markedNode?.Reference);
				}

				var localChildren = await _nodeOperations.ListNodes(node).ConfigureAwait(false);
				foreach (var childNode in localChildren.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase))
				{
					children.Add(await BuildRemoteNodeAsync(childNode, token).ConfigureAwait(false));
				}
			}
			catch (Exception ex)
			{
				_exceptionHandler!.HandleAsWarning(ex, $"Failed listing children for `{node.Name}`");
				children.Add(GetFailedChild(ex));
			}
		}

		return new RemoteTreeItemModel(node, children, IsMountedRoot: isMountedRoot, MarkedReference: markedNode?.Reference);
	}

	/// <summary>
	/// Traces the mounted journal's root node and builds it flagged as a mounted root. Returns null
	/// when the node isn't mounted or the trace finds no node; an error becomes a failed child.
	/// </summary>
	private async Task<RemoteTreeItemModel?> TryBuildMountedRootChildAsync(Node node, CancellationToken token)
	{
		if (node.MountedRoot is null)
		{
			return null;
		}

		try
		{
			var trace = await _nodeOperations!.TraceNodeRaw(node.MountedRoot.JournalId, node.MountedRoot.JournalId, token).Operation().ConfigureAwait(false);
			var child = trace.Node;
			return child is null ? null : await BuildRemoteNodeAsync(child, token, true).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, $"Failed loading mounted root for `{node.Name}`");
			return GetFailedChild(ex);
		}
	}

	/// <summary>
	/// The detail is built on the thread pool, and the method returns to the UI thread to publish
	/// it. It is published only if no newer selection has happened; on failure the previous detail
	/// stays.
	/// </summary>
	private async Task LoadLocalDetailAsync(LocalTreeItemViewModel item, int version)
	{
		try
		{
			var detail = await Task.Run(() =>
			{
				var (placeholderInfo, fileSystemInfo) = GetDetailInfo(item);
				return StorageExplorerDetail.CreateForLocal(item, placeholderInfo, fileSystemInfo);
			}, CancellationToken.None).ConfigureAwait(true);

			if (version == _detailVersion)
			{
				SelectedDetail = detail;
			}
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsWarning(ex, $"Failed building detail for `{item.FullPath}`");
		}
	}

	/// <summary>
	/// Either part can come back null. If the handle info is read but the placeholder query fails,
	/// the file system info is still returned, and the error is logged at debug level.
	/// </summary>
	private (StandardPlaceholderInfo<FileIdentityV4>? placeholderInfo, FileSystemEntry? fileSystemInfo) GetDetailInfo(LocalTreeItemViewModel item)
	{
		StandardPlaceholderInfo<FileIdentityV4>? placeholderInfo = null;
		FileSystemEntry? fileSystemInfo = null;

		try
		{
			using var handle = _fileOperationWrapper!.OpenHandle(item.FullPath, (EvriLix.Shared.Data.DesiredAccess)0, FileShare.Read | FileShare.Write | FileShare.Delete);
			fileSystemInfo = _fileOperationWrapper.GetHandleInfo(handle).ToFileSystemEntry();
			placeholderInfo = _cloudFilterApi!.GetStandardPlaceholderInfo(handle);
		}
		catch (Exception ex)
		{
			_exceptionHandler!.HandleAsDebug(ex, $"Failed retrieving detail info for `{item.FullPath}`");
		}

		return (placeholderInfo, fileSystemInfo);
	}

	/// <summary>
	/// Immutable snapshots built off the UI thread, then turned into view models by ApplyTrees.
	/// </summary>
	private sealed record LocalTreeItemModel(FileSystemEntry Entry, string FullPath, IReadOnlyList<LocalTreeItemModel> Children, Exception? exception = null);

	private sealed record RemoteTreeItemModel(Node Node, IReadOnlyList<RemoteTreeItemModel> Children, bool IsMountedRoot, NodeReference? MarkedReference = null, Exception? Exception = null);

	/// <summary>
	/// Ids, flags and references are stored as strings so the JSON dump is easy to read.
	/// </summary>
	private sealed record LocalExportNode(string Name,
		string Path,
		string FileId,
		string Attributes,
		long Length,
		string ReparsePointTag,
		bool IsDirectory,
		LocalExportPlaceholder? Placeholder,
		string? PlaceholderError,
		IReadOnlyList<LocalExportNode> Children);

	private sealed record LocalExportPlaceholder(string PinState,
		string InSyncState,
		string FileIdentity,
		long OnDiskDataSize,
		long ValidatedDataSize,
		long ModifiedDataSize);

	private sealed record RemoteExportNode(string Name,
		Guid NodeId,
		NodeType NodeType,
		string Reference,
		long Size,
		DateTimeOffset ModTime,
		bool HasThumbnail,
		string? LocalNodeInfo,
		string? MountedRoot,
		string? MarkedReference,
		IReadOnlyList<RemoteExportNode> Children);
}
