/*
 * Compares one local directory with the journal's node listing for it and sends reconcile requests
 * for the differences. StartImpl opens the directory by Input.FileId under the sync root drive and
 * hands the handle to Scan. Scan runs its steps in a fixed order: load the nodes into
 * dictionaries, cache view-only journal permissions, enumerate the directory, then sort each node
 * left in _allNodes. Nodes whose name matches an untracked local item go to remote reconciliation
 * as collisions, and marked nodes also go to remote reconciliation. The remaining nodes get
 * placeholders in bulk. Untracked items not involved in a collision go to local reconciliation
 * unless an operation already in flight absorbs them.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Operations;
using EvriLix.SyncEngine.Operations.Local;

namespace EvriLix.SyncEngine;

internal sealed partial class DirectoryScanOperation : Operation<DirectoryScanInput>
{
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IRalveRiaJournalNodeOperations _ralveRiaOperations;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IOperationRequestor _requestor;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly BulkPlaceholderCreator _bulkCreator;
    private readonly IDebugDelayService _debugDelayService;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IJournalPermissionCache _permissionCache;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IViewOnlyAcl _viewOnlyAcl;
    /// <summary>
    /// Maps each governing journal to whether its permission is Viewer; PrepareViewOnlyCheck fills
    /// it, and the root and shared root journals never get an entry.
    /// </summary>
    private readonly Dictionary<Guid, bool> _viewOnlyJournals = new();
    /// <summary>
    /// These counters feed only the closing log lines and the display name; _suppressedCount is
    /// raised by TrySuppressForInFlightOp.
    /// </summary>
    private int _processedCount;
    private int _skipCount;
    private int _suppressedCount;
    private int _failedCount;

    /// <summary>
    /// The null! fields are assigned at the start of Scan and are not valid before
    /// SetupNodesDictionaries has run.
    /// </summary>
    private Node _scannedDirectoryNode = null!;
    /// <summary>
    /// Stays null unless at least one journal was cached in _viewOnlyJournals.
    /// </summary>
    private LocalPath? _scannedDirectoryPath;
    /// <summary>
    /// Holds only nodes with a LocalNodeInfo whose FileId no other node claims.
    /// </summary>
    private Dictionary<FileId, Node> _nodesByFileId = null!;
    private Dictionary<Guid, Node> _allNodes = null!;

    /// <summary>
    /// Keyed by item name with case ignored, so "Report.docx" in the journal matches a local
    /// "report.docx"; the value is the local FileId.
    /// </summary>
    private readonly Dictionary<string, FileId> _untrackedItems = new(StringComparer.OrdinalIgnoreCase);

    public DirectoryScanOperation(
        ISyncRootPathProvider syncRootPathProvider,
        IRalveRiaJournalNodeOperations ralveRiaOperations,
        IFileOperationWrapper fileOperationWrapper,
        IOperationRequestor requestor,
        ICloudFilterApiV4 cloudFilterApi,
        BulkPlaceholderCreator bulkCreator,
        IDebugDelayService debugDelayService,
        IPathHashConverter pathHashConverter,
        IJournalPermissionCache permissionCache,
        IRalveRiaJournalInfo journalInfo,
        IViewOnlyAcl viewOnlyAcl,
        ILogger<DirectoryScanOperation> logger) : base(logger)
    {
        _permissionCache = permissionCache;
        _journalInfo = journalInfo;
        _viewOnlyAcl = viewOnlyAcl;
        _syncRootPathProvider = syncRootPathProvider;
        _ralveRiaOperations = ralveRiaOperations;
        _fileOperationWrapper = fileOperationWrapper;
        _requestor = requestor;
        _cloudFilterApi = cloudFilterApi;
        _bulkCreator = bulkCreator;
        _debugDelayService = debugDelayService;
        _pathHashConverter = pathHashConverter;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        using var driveHandle = _syncRootPathProvider.GetSyncRootDriveHandle();
        // Input.FileId must be set, because .Value throws on null; the handle asks only for
        // attribute reads and shares read, write and delete, so the scan does not block other
        // writers.
        using var handle = _fileOperationWrapper.OpenHandle(driveHandle, Input.FileId!.Value, DesiredAccess.FileReadAttributes, FileShare.Read | FileShare.Write | FileShare.Delete, false);

        await Scan(handle, ct).ConfigureAwait(false);
    }

    private async ValueTask Scan(
        SafeHandle handle,
        CancellationToken ct)
    {
        // The elapsed time is reported in the final log line.
        var sw = Stopwatch.StartNew();

        _scannedDirectoryNode = Input.DirectoryNode;
        InitializeDisplayName();
        // The dictionaries must exist before PrepareViewOnlyCheck and Enumerate, both of which
        // read _allNodes.
        await SetupNodesDictionaries().ConfigureAwait(false);
        await PrepareViewOnlyCheck(handle).ConfigureAwait(false);

        // If enumeration throws, the exception leaves Scan here, so no reconcile request or
        // placeholder is produced for a partial scan.
        Enumerate(handle, ct);

        var neverMarked = new List<Node>();
        var confirmedCollisions = new HashSet<FileId>();
        var (markedMissingCount, collisionCount) = (0, 0);
        // The checks run in order: an untracked name match wins over a mark, and only unmatched,
        // unmarked nodes become placeholders.
        foreach (var node in _allNodes.Values)
        {
            if (_untrackedItems.TryGetValue(node.Name, out var windowsFileId))
            {
                _logger.LogDebug("Untracked collider for `{NodeName}`, dispatching remote reconciliation", node.Name);
                // Recording the FileId lets the untracked loop skip it, because remote
                // reconciliation already covers that name.
                confirmedCollisions.Add(windowsFileId);
                collisionCount++;
                _requestor.RequestSpecificOperation(new ReconcileFromRemoteInput
                {
                    FileId = null,
                    ParentOperationId = OperationId,
                    Node = node,
                    Recurse = false,
                    Reason = "DirScan untracked collision",
                });
            }
            else if (node.LocalNodeInfo is not null)
            {
                _logger.LogDebug("Requesting reconciliation for marked node `{NodeName}`", node.Name);
                markedMissingCount++;
                _requestor.RequestSpecificOperation(new ReconcileFromRemoteInput
                {
                    FileId = null,
                    ParentOperationId = OperationId,
                    Node = node,
                    Recurse = false,
                });
            }
            else
            {
                // These nodes have no local mark, so they are created together later rather than
                // reconciled one by one.
                neverMarked.Add(node);
            }
        }

        // This uses the set count, not collisionCount, because two nodes whose names differ only
        // by case hit the same untracked entry. Example: 5 untracked items and 2 distinct collided
        // FileIds give 3, and that count still includes any item suppressed below.
        var untrackedCount = _untrackedItems.Count - confirmedCollisions.Count;
        foreach (var (item, windowsFileId) in _untrackedItems)
        {
            if (confirmedCollisions.Contains(windowsFileId))
            {
                continue;
            }

            // An operation already running for this FileId takes over the reconcile, so no
            // duplicate request is sent.
            if (TrySuppressForInFlightOp(windowsFileId))
            {
                continue;
            }

            _logger.LogDebug("Requesting change for untracked `{Item}`", item);
            _requestor.RequestSpecificOperation(new ReconcileFromLocalInput
            {
                FileId = windowsFileId,
                Reason = "DirScan untracked",
                ParentOperationId = OperationId,
                ParentIdentityHint = _scannedDirectoryNode.ToIdentity(),
            });
        }

        if (neverMarked.Count > 0)
        {
            // The path is resolved from the handle only when there is something to create.
            var dirPath = _fileOperationWrapper.GetFilePathByHandle(handle);
            _logger.LogInformation(
                "Bulk creating placeholders for {Count} never-marked nodes in `{Dir}`, NodeId={NodeId}",
                neverMarked.Count,
                _pathHashConverter.GetHashedPath(dirPath),
                _scannedDirectoryNode.NodeId);
            await _bulkCreator.CreateForNewNodes(neverMarked.ToArray(), dirPath, OperationId, ct).ConfigureAwait(false);
        }

        // The summary is logged only when something was dispatched or items failed; a scan with
        // only placeholders stays quiet here.
        if (markedMissingCount > 0 || collisionCount > 0 || untrackedCount > 0 || _failedCount > 0)
        {
            _logger.LogInformation(
                "Scan dispatched for FileId=`{FileId}`, NodeId={NodeId}: {MarkedMissing} marked-missing, {Collisions} collisions, {Untracked} untracked, {NeverMarked} new placeholders, {Suppressed} suppressed (in-flight), {Failed} items skipped after a failure",
                Input.FileId,
                _scannedDirectoryNode.NodeId,
                markedMissingCount,
                collisionCount,
                untrackedCount,
                neverMarked.Count,
                _suppressedCount,
                _failedCount);
        }

        // Example: 10 processed, 10 skipped and 0 nodes left gives false, so the line is logged at
        // Debug; any unsynced item or leftover node raises it to Information.
        var hadChildren = _processedCount > _skipCount || _allNodes.Count > 0;
        _logger.Log(hadChildren ? LogLevel.Information : LogLevel.Debug, "Scanned `{Dir}` FileId=`{FileId}`, NodeId={NodeId} in {Elapsed}ms, {Count} items, {SkipCount} already synced, {NodeCount} nodes listed", _pathHashConverter.GetHashedPath(_scannedDirectoryNode.Name), Input.FileId, _scannedDirectoryNode.NodeId, sw.ElapsedMilliseconds, _processedCount, _skipCount, _allNodes.Count);
    }

    private async Task SetupNodesDictionaries()
    {
        var nodes = await _ralveRiaOperations.ListNodes(_scannedDirectoryNode).ConfigureAwait(false);
        // ToDictionary throws if the listing holds a duplicate NodeId.
        _allNodes = nodes.ToDictionary(n => n.NodeId);

        // A FileId claimed by more than one node is unreliable for matching, so the marks of such nodes are dropped for this scan.
        _nodesByFileId = new();
        HashSet<FileId>? excludedFileIds = null;
        foreach (var node in nodes)
        {
            if (node.LocalNodeInfo is not { } localInfo)
            {
                continue;
            }

            // Example: nodes A and B both hold FileId 7, so adding B fails and 7 goes into the
            // excluded set, which keeps it only once even if a third node also claims it.
            if (!_nodesByFileId.TryAdd(localInfo.FileId, node))
            {
                (excludedFileIds ??= new()).Add(localInfo.FileId);
            }
        }

        // This is the usual case with no shared FileIds, so no marks are dropped.
        if (excludedFileIds is null)
        {
            return;
        }

        foreach (var id in excludedFileIds)
        {
            _nodesByFileId.Remove(id);
        }

        foreach (var node in nodes)
        {
            if (node.LocalNodeInfo is not { } localInfo || !excludedFileIds.Contains(localInfo.FileId))
            {
                continue;
            }

            _logger.LogWarning("FileId {FileId} in `{Dir}` is claimed by more than one node; ignoring the mark of `{Name}` for this scan", localInfo.FileId, _pathHashConverter.GetHashedPath(Input.DirectoryNode.Name), _pathHashConverter.GetHashedPath(node.Name));
            // The dictionary entry becomes a copy without LocalNodeInfo, and the nodes list is
            // left unchanged. Scan then treats A and B as never-marked unless a name collision
            // catches them first.
            _allNodes[node.NodeId] = node with { LocalNodeInfo = null };
        }
    }

    private void InitializeDisplayName()
    {
        UpdateDisplayName(_scannedDirectoryNode.Name);
    }

    private void Enumerate(SafeHandle handle, CancellationToken ct)
    {
        try
        {
            EnumerateImpl(handle, ct);
        }
        catch (Exception e)
        {
            _logger.LogDebug(e, "Failed enumerating. Scanned before failing {Count}", _processedCount);
            // The failure is recorded in the display name, and the exception is rethrown so the
            // operation still fails.
            UpdateDisplayName($"{_displayName.Value}, scanned before failing {_processedCount}");
            throw;
        }

        UpdateDisplayName($"{_displayName.Value}, scanned {_processedCount} total, skipped {_skipCount} synced");
    }

    private async ValueTask PrepareViewOnlyCheck(SafeHandle handle)
    {
        foreach (var node in _allNodes.Values)
        {
            // A mounted root's journal governs its node; otherwise the node's own reference
            // journal does.
            var governingJournalId = node.MountedRoot?.JournalId ?? node.Reference.JournalId;
            // Each journal is queried at most once per scan once it is cached.
            if (governingJournalId == _journalInfo.RootJournalId ||
                governingJournalId == _journalInfo.SharedRootJournalId ||
                _viewOnlyJournals.ContainsKey(governingJournalId))
            {
                continue;
            }

            // A null result leaves no entry, so the same journal is queried again for the next
            // node that belongs to it.
            if (await _permissionCache.GetPermissionsAsync(governingJournalId).ConfigureAwait(false) is { } nodePermissions)
            {
                _viewOnlyJournals[governingJournalId] = nodePermissions == Permissions.Viewer;
            }
        }

        if (_viewOnlyJournals.Count > 0)
        {
            // The path is taken from the open handle, so it reflects where the directory is now.
            _scannedDirectoryPath = _fileOperationWrapper.GetFilePathByHandle(handle);
        }
    }

    private bool TrySuppressForInFlightOp(FileId fileId)
    {
        // A true result means the requestor marked the in-flight operation to reconcile when it
        // finishes.
        if (!_requestor.TrySuppressRedundantReconcile(fileId))
        {
            return false;
        }

        _logger.LogDebug("Suppressed DirScan reconcile for `{Id}` — op already in flight, marked ReconcileOnFinish", fileId);
        _suppressedCount++;
        return true;
    }
}
