/*
 * Carries out single per-path inline actions against the local file system, the placeholder layer
 * and the journal of nodes, choosing a handler by the action's runtime type and throwing
 * InvalidOperationException for any type without a handler. Each handler logs the action, makes
 * one or a few calls on the injected services and maps the result to an InlineActionOutcome:
 * Completed on success, ReReconcile when a step reports false, and WorldMoved when a mark-in-sync
 * update fails. Several handlers await sync barrier and debug delay checkpoints at fixed points
 * before or after their local mutation. The create and rename handlers queue follow-up work, a
 * directory scan or a local reconcile, under the caller's operation id instead of doing it inline.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Executes <see cref="InlineAction"/>s, dispatching each to its handler with per-action logging.
/// </summary>
internal sealed class InlineActionExecutor
{
    /// <summary>
    /// Supplies deconflicted paths, file ids read from disk and existence checks; it is used by the
    /// rename, conflict and create handlers.
    /// </summary>
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IPlaceholderService _placeholderService;
    private readonly IFileOperationService _fileOperationService;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly IOperationRequestor _requestor;
    private readonly ISyncRootPathProvider _pathProvider;
    /// <summary>
    /// Cloud filter API, used only by the revert handler on a handle opened through the path
    /// provider.
    /// </summary>
    private readonly ICloudFilterApiV4 _cfApi;
    /// <summary>
    /// Barrier and delay services are awaited with the caller's cancellation token at the named
    /// points, placing each checkpoint at a fixed step of its handler.
    /// </summary>
    private readonly ISyncBarrier _syncBarrier;
    private readonly IDebugDelayService _debugDelayService;
    /// <summary>
    /// Applies the deny entry that locks an item for local access and reports success as a bool.
    /// </summary>
    private readonly IViewOnlyAcl _viewOnlyAcl;
    private readonly ILogger<InlineActionExecutor> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="InlineActionExecutor"/> class.
    /// </summary>
    public InlineActionExecutor(
        IFileOperationWrapper fileOperationWrapper,
        IPlaceholderService placeholderService,
        IFileOperationService fileOperationService,
        IRalveRiaJournalNodeOperations nodeOperations,
        IOperationRequestor requestor,
        ISyncRootPathProvider pathProvider,
        ICloudFilterApiV4 cfApi,
        ISyncBarrier syncBarrier,
        IDebugDelayService debugDelayService,
        IViewOnlyAcl viewOnlyAcl,
        ILogger<InlineActionExecutor> logger)
    {
        _viewOnlyAcl = viewOnlyAcl;
        _fileOperationWrapper = fileOperationWrapper;
        _placeholderService = placeholderService;
        _fileOperationService = fileOperationService;
        _nodeOperations = nodeOperations;
        _requestor = requestor;
        _pathProvider = pathProvider;
        _cfApi = cfApi;
        _syncBarrier = syncBarrier;
        _debugDelayService = debugDelayService;
        _logger = logger;
    }

    /// <summary>
    /// Executes a single inline action.
    /// </summary>
    public Task<InlineActionOutcome> ExecuteAsync(InlineAction action, Guid operationId, CancellationToken ct) => action switch
    {
        StripIdentityAction strip => ExecuteStripIdentity(strip, ct),

        RenameToConflictAction rename => ExecuteRenameToConflict(rename, ct),

        CreatePlaceholderAction create => ExecuteCreatePlaceholder(create, operationId, ct),

        UpdatePlaceholderAction update => ExecuteUpdatePlaceholder(update, ct),

        ConvertToPlaceholderAction convert => ExecuteConvertToPlaceholder(convert, ct),

        DeleteLocalAction delete => ExecuteDeleteLocal(delete, ct),

        RenameLocalAction rename => ExecuteRenameLocal(rename, operationId, ct),

        MarkNodeAction mark => ExecuteMarkNode(mark),

        ConvertToExcludedPlaceholderAction convert => ExecuteConvertToExcludedPlaceholder(convert),

        ClearExcludedPinStateAction clear => ExecuteClearExcludedPinState(clear),

        SetExcludedPinStateAction setExcluded => ExecuteSetExcludedPinState(setExcluded),

        SetPinStateAction setPin => ExecuteSetPinState(setPin),

        SetLocalAccessAction localAccess => ExecuteSetLocalAccess(localAccess),

        UnmarkNodeAction unmark => ExecuteUnmarkNode(unmark),

        RevertPlaceholderAction revert => ExecuteRevertPlaceholder(revert),

        _ => throw new InvalidOperationException(
            $"No executor arm for inline action {action.GetType().Name}"
        ),
    };

    /// <summary>
    /// Only the journal node operations are called here.
    /// </summary>
    private async Task<InlineActionOutcome> ExecuteUnmarkNode(UnmarkNodeAction unmark)
    {
        _logger.LogDebug("[NTFS] UnmarkNode {NodeId}", unmark.Node.NodeId);
        await _nodeOperations.UnmarkNode(unmark.Node).ConfigureAwait(false);
        return InlineActionOutcome.Completed;
    }

    private Task<InlineActionOutcome> ExecuteRevertPlaceholder(RevertPlaceholderAction revert)
    {
        _logger.LogDebug("[NTFS] RevertPlaceholder `{FileId}`", revert.FileId);
        using SafeHandle handle = _pathProvider.OpenHandle(
            revert.FileId,
            DesiredAccess.GENERIC_READ | DesiredAccess.WRITE_DAC,
            System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete);
        // The using declaration above keeps the handle open until the method returns, so the
        // revert runs on it; sharing read, write and delete lets other openers keep using the item
        // meanwhile.
        _cfApi.RevertPlaceholder(handle);
        return Task.FromResult(InlineActionOutcome.Completed);
    }

    private Task<InlineActionOutcome> ExecuteSetLocalAccess(SetLocalAccessAction localAccess)
    {
        _logger.LogDebug("[NTFS] SetLocalAccess `{FileId}` -> {Wanted}", localAccess.FileId, localAccess.Wanted);
        // The last argument is true only when the wanted access is Locked; any other LocalAccess
        // value passes false.
        bool ok = _viewOnlyAcl.ApplyDeny(localAccess.FileId, localAccess.IsDirectory, localAccess.Wanted == LocalAccess.Locked);
        // A false result from the ACL service asks for the path to be reconciled again instead of
        // completing.
        return Task.FromResult(ok ? InlineActionOutcome.Completed : InlineActionOutcome.ReReconcile);
    }

    private Task<InlineActionOutcome> ExecuteSetPinState(SetPinStateAction setPin)
    {
        _logger.LogDebug("[NTFS] SetPinState `{FileId}` -> {PinState}", setPin.FileId, setPin.PinState);
        // The pin state is set synchronously, so the result is wrapped in an already completed
        // task, as in the other synchronous handlers.
        _placeholderService.SetPinState(setPin.FileId, setPin.PinState);
        return Task.FromResult(InlineActionOutcome.Completed);
    }

    private async Task<InlineActionOutcome> ExecuteStripIdentity(StripIdentityAction strip, CancellationToken ct)
    {
        _logger.LogDebug("[NTFS] StripIdentity `{FileId}`", strip.FileId);
        await _placeholderService.StripIdentityAsync(strip.FileId, ct).ConfigureAwait(false);

        // The barrier and delay run only after the identity has been stripped, so the
        // LocalMutationDone checkpoint is reached with the strip already finished.
        await _syncBarrier.CheckAsync(SyncBarrierPoint.LocalMutationDone, ct).ConfigureAwait(false);
        await _debugDelayService.DelayAsync(DebugDelayPoint.ConflictBeforeTag, ct).ConfigureAwait(false);

        return InlineActionOutcome.Completed;
    }

    private async Task<InlineActionOutcome> ExecuteRenameToConflict(RenameToConflictAction rename, CancellationToken ct)
    {
        // The conflict name is derived from the original path, while the rename itself targets the
        // item by file id.
        LocalPath conflictPath = _fileOperationWrapper.GetDeconflictingPath(rename.OriginalPath);

        _logger.LogDebug("[NTFS] RenameToConflict `{FileId}` → `{ConflictPath}`", rename.FileId, conflictPath);
        await _fileOperationService.RenameAsync(rename.FileId, conflictPath, ct).ConfigureAwait(false);

        return InlineActionOutcome.Completed;
    }

    private async Task<InlineActionOutcome> ExecuteCreatePlaceholder(CreatePlaceholderAction create, Guid operationId, CancellationToken ct)
    {
        LocalPath localPath;

        // Both checkpoints run before any name is chosen or any file is created.
        await _syncBarrier.CheckAsync(SyncBarrierPoint.ConvertToPlaceholderBeforeCreate, ct).ConfigureAwait(false);
        await _debugDelayService.DelayAsync(DebugDelayPoint.ConvertBeforeCreateLocal, ct).ConfigureAwait(false);

        string onDiskName;
        // With an explicit local file name, the name is deconflicted against the parent directory
        // and the on-disk name is taken from that result; otherwise the name comes from
        // LocalName.ForNewReplica with no deconflicting here.
        if (create.LocalFileName is not null)
        {
            localPath = _fileOperationWrapper.GetDeconflictingPath(create.ParentPath.Combine(create.LocalFileName));
            onDiskName = localPath.Name;
        }
        else
        {
            onDiskName = LocalName.ForNewReplica(create.Node);
        }

        // The placeholder is created under the chosen local name while the node keeps its
        // own name.
        Node placeholderNode = create.Node with { Name = onDiskName };

        _logger.LogDebug(
            "[NTFS] CreatePlaceholder node={NodeId} `{NodeName}` in `{ParentPath}` localName=`{LocalName}`",
            create.Node.NodeId, create.Node.Name, create.ParentPath, onDiskName);

        // The identity is built from create.Node rather than from placeholderNode.
        FileIdentityV4 fileIdentity = create.Node.ToIdentity();
        await _placeholderService.CreateAsync(placeholderNode, create.ParentPath, fileIdentity, ct).ConfigureAwait(false);

        // The path is rebuilt from the parent and the on-disk name so it holds in both branches,
        // and the new item's file id is read back from disk only after creation.
        localPath = create.ParentPath.Combine(onDiskName);
        FileId createdFileId = _fileOperationWrapper.GetFileId(localPath);
        // The journal stores a local name only when it differs ordinally from the node name: node
        // 'a.txt' placed on disk as 'b.txt' records 'b.txt', 'a.txt' records null, and the
        // case-only 'A.txt' is recorded because the comparison is ordinal.
        string? markedLocalName = string.Equals(onDiskName, create.Node.Name, StringComparison.Ordinal) ? null : onDiskName;
        // Marking follows creation, so the node is linked to the file id the new placeholder
        // actually received.
        await _nodeOperations.MarkNode(create.Node, new LocalNodeInfo { FileId = createdFileId }, markedLocalName).ConfigureAwait(false);

        await _debugDelayService.DelayAsync(DebugDelayPoint.ConvertAfterMarkNode, ct).ConfigureAwait(false);

        _logger.LogDebug(
            "[NTFS] Created+Marked node={NodeId} `{NodeName}` → `{FileId}`",
            create.Node.NodeId, create.Node.Name, createdFileId);

        // Children are not created here; when requested, a directory scan for the new file id is
        // queued under the same operation id.
        if (create.PopulateChildren)
        {
            _requestor.RequestSpecificOperation<DirectoryScanInput>(new DirectoryScanInput
            {
                FileId = createdFileId,
                DirectoryNode = create.Node,
            }, operationId);
        }

        return InlineActionOutcome.Completed;
    }

    private async Task<InlineActionOutcome> ExecuteUpdatePlaceholder(UpdatePlaceholderAction update, CancellationToken ct)
    {
        // Both checkpoints run before the update call.
        await _syncBarrier.CheckAsync(SyncBarrierPoint.UpdatePlaceholderBeforeRecheck, ct).ConfigureAwait(false);
        await _debugDelayService.DelayAsync(DebugDelayPoint.UpdateBeforeRecheck, ct).ConfigureAwait(false);

        _logger.LogDebug(
            "[NTFS] UpdatePlaceholder `{FileId}` node={NodeId} markInSync={MarkInSync}",
            update.FileId, update.Node.NodeId, update.MarkInSync);

        FileIdentityV4 fileIdentity = update.Node.ToIdentity();
        // The action's USN, dehydrate flag and mark-in-sync flag are passed through; a false
        // result means the update did not apply.
        bool ok = await _placeholderService.UpdateAsync(update.FileId, update.Node, fileIdentity, ct, update.Usn, update.Dehydrate, update.MarkInSync).ConfigureAwait(false);
        if (!ok)
        {
            // When the update was to mark the item in sync, the remaining effects stop here.
            if (update.MarkInSync)
            {
                _logger.LogInformation(
                    "Placeholder `{FileId}` USN changed mid-update, stopping effects for re-reconciliation",
                    update.FileId);
                return InlineActionOutcome.WorldMoved;
            }

            // Without MarkInSync, a failed update only asks for the path to be reconciled again.
            return InlineActionOutcome.ReReconcile;
        }

        return InlineActionOutcome.Completed;
    }

    private async Task<InlineActionOutcome> ExecuteConvertToPlaceholder(ConvertToPlaceholderAction convert, CancellationToken ct)
    {
        // The LocalMutationStarting checkpoint and the delay precede the identity write.
        await _syncBarrier.CheckAsync(SyncBarrierPoint.LocalMutationStarting, ct).ConfigureAwait(false);
        await _debugDelayService.DelayAsync(DebugDelayPoint.ConvertBeforeIdentityWrite, ct).ConfigureAwait(false);

        _logger.LogDebug(
            "[NTFS] ConvertToPlaceholder `{FileId}` node={NodeId}",
            convert.FileId, convert.Node.NodeId);

        FileIdentityV4 fileIdentity = convert.Node.ToIdentity();
        // No return value is inspected, so this handler completes whenever the call returns
        // without throwing.
        await _placeholderService.ConvertToPlaceholderAsync(convert.FileId, convert.Node, fileIdentity, ct, convert.MarkInSync).ConfigureAwait(false);

        return InlineActionOutcome.Completed;
    }

    private async Task<InlineActionOutcome> ExecuteDeleteLocal(DeleteLocalAction delete, CancellationToken ct)
    {
        _logger.LogDebug("[NTFS] DeleteLocal `{FileId}`", delete.FileId);
        // The item is deleted by file id, so the path it currently sits at does not matter.
        await _fileOperationService.DeleteAsync(delete.FileId, ct).ConfigureAwait(false);

        return InlineActionOutcome.Completed;
    }

    private async Task<InlineActionOutcome> ExecuteRenameLocal(RenameLocalAction rename, Guid operationId, CancellationToken ct)
    {
        // A different item already at the target path is moved to a deconflicted name first so the
        // rename does not collide with it; when the occupant is the renamed item itself, nothing
        // is moved.
        if (_fileOperationWrapper.ValidItemExists(rename.NewPath))
        {
            FileId occupant = _fileOperationWrapper.GetFileId(rename.NewPath);
            if (occupant != rename.FileId)
            {
                LocalPath asidePath = _fileOperationWrapper.GetDeconflictingPath(rename.NewPath);
                _logger.LogDebug(
                    "[NTFS] RenameLocal target `{NewPath}` held by `{Occupant}` — moving it to `{AsidePath}`",
                    rename.NewPath, occupant, asidePath);
                await _fileOperationService.RenameAsync(occupant, asidePath, ct).ConfigureAwait(false);
                // The moved occupant is reconciled later under the same operation id, with a
                // reason naming the contested name.
                _requestor.RequestSpecificOperation<ReconcileFromLocalInput>(new ReconcileFromLocalInput
                {
                    FileId = occupant,
                    Reason = $"Moved aside so a remote rename could take `{rename.NewPath.Name}`",
                }, operationId);
            }
        }

        _logger.LogDebug("[NTFS] RenameLocal `{FileId}` → `{NewPath}`", rename.FileId, rename.NewPath);
        // The rename targets the item by file id and runs after any occupant has been moved aside.
        await _fileOperationService.RenameAsync(rename.FileId, rename.NewPath, ct).ConfigureAwait(false);

        return InlineActionOutcome.Completed;
    }

    private async Task<InlineActionOutcome> ExecuteMarkNode(MarkNodeAction mark)
    {
        // Same rule as in the create handler: a name equal to the node name is stored as null, and
        // a null LocalFileName also yields null.
        string? markedLocalName = string.Equals(mark.LocalFileName, mark.Node.Name, StringComparison.Ordinal)
            ? null
            : mark.LocalFileName;
        _logger.LogDebug(
            "[NTFS] MarkNode {NodeId} → `{FileId}` localName=`{LocalName}`",
            mark.Node.NodeId, mark.FileId, markedLocalName);
        await _nodeOperations.MarkNode(mark.Node, new LocalNodeInfo { FileId = mark.FileId }, markedLocalName).ConfigureAwait(false);

        return InlineActionOutcome.Completed;
    }

    private Task<InlineActionOutcome> ExecuteSetExcludedPinState(SetExcludedPinStateAction setExcluded)
    {
        _logger.LogDebug("[NTFS] SetExcludedPinState `{FileId}`", setExcluded.FileId);
        _placeholderService.SetExcludedPinState(setExcluded.FileId);
        return Task.FromResult(InlineActionOutcome.Completed);
    }

    private Task<InlineActionOutcome> ExecuteConvertToExcludedPlaceholder(ConvertToExcludedPlaceholderAction convert)
    {
        _logger.LogDebug("[NTFS] ConvertToExcludedPlaceholder `{FileId}`", convert.FileId);
        _placeholderService.ConvertToExcludedPlaceholder(convert.FileId);
        return Task.FromResult(InlineActionOutcome.Completed);
    }

    private Task<InlineActionOutcome> ExecuteClearExcludedPinState(ClearExcludedPinStateAction clear)
    {
        _logger.LogDebug("[NTFS] ClearExcludedPinState (loud exclusion) `{FileId}`", clear.FileId);
        // A false result means the pin is still set; that case is logged as a warning and returns
        // ReReconcile.
        if (_placeholderService.ClearExcludedPinState(clear.FileId))
        {
            return Task.FromResult(InlineActionOutcome.Completed);
        }

        _logger.LogWarning("Clearing the excluded pin on `{FileId}` left it set; backing off instead of re-reconciling", clear.FileId);
        return Task.FromResult(InlineActionOutcome.ReReconcile);
    }
}
