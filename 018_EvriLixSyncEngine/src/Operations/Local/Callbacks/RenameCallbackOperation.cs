/*
 * Decides whether a rename or move of a synced item may go ahead, and answers the callback with an
 * acknowledgement or an error. A rename flagged with POSIX delete semantics but not POSIX rename
 * semantics is handled as a move out of the sync root. That move is approved, and the node is then
 * queued on the DeleteCoalescer for a remote delete. Any other rename is checked in order for a
 * valid target directory, a target outside the root path itself, root folder protection, a tracked
 * destination, the shared root's top level and write permission. The first check that settles the
 * case responds and returns; exceptions send an error response and are rethrown.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.Shared.Utility.Handles;
using EvriLix.SyncEngine.Core.Dispatch;
using EvriLix.SyncEngine.Core.Operations;
using ICloudFilterApiV4 = EvriLix.Shared.Contracts.ICloudFilterApiV4;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;

namespace EvriLix.SyncEngine.Operations.Local.Callbacks;
internal sealed class RenameCallbackOperation : Operation<RenameCallbackInput> {
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IJournalPermissionCache _permissionCache;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly DeleteCoalescer _deleteCoalescer;
    private readonly ISyncBarrier _syncBarrier;

    public RenameCallbackOperation(ICloudFilterApiV4 cloudFilterApi,
        ISyncRootPathProvider pathProvider, IJournalPermissionCache permissionCache,
        IRalveRiaJournalInfo journalInfo, IRalveRiaJournalNodeOperations nodeOperations,
        DeleteCoalescer deleteCoalescer, ISyncBarrier syncBarrier, ILogger<RenameCallbackOperation> logger)
        : base(logger) {
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _permissionCache = permissionCache;
        _journalInfo = journalInfo;
        _nodeOperations = nodeOperations;
        _deleteCoalescer = deleteCoalescer;
        _syncBarrier = syncBarrier;
    }

    protected override async ValueTask StartImpl(CancellationToken ct) {
        try {
            var flags = Input.CallbackData.Parameters.Flags;

            // PosixDeleteSemantics set without PosixRenameSemantics is taken as the item leaving
            // the sync root. It therefore takes the delete path and skips all destination checks.
            if (flags.HasFlag(RenameCallbackParameters.RenameFlags.PosixDeleteSemantics) &&
                !flags.HasFlag(RenameCallbackParameters.RenameFlags.PosixRenameSemantics)) {
                await HandleMoveOutOfSyncRoot(ct).ConfigureAwait(false);
                return;
            }

            // Path.GetDirectoryName yields null for a volume root target such as `C:\`, which is
            // refused as an invalid destination.
            var targetDirectory = Path.GetDirectoryName(Input.CallbackData.Parameters.TargetPath.ToString());

            if (targetDirectory == null) {
                _logger.LogWarning("Preventing turning of directory into root or invalid");
                RespondError("invalid destination", new InvalidFileMoveException(),
                    SyncStatus.UnsuccessfulMoveOperation);
                return;
            }

            // With root `C:\Sync`, a target directory of `C:\Sync` gives `.`, and `C:\Other` gives
            // `..\Other`; both are refused. `C:\Sync\Docs` gives `Docs` and passes.
            var relativePath = Path.GetRelativePath(_pathProvider.GetRootPath(), targetDirectory);

            if (relativePath == "." || relativePath.StartsWith("..")) {
                _logger.LogWarning("Preventing move into sync root directory");
                RespondError("move into sync root", new InvalidFileMoveException(),
                    SyncStatus.UnsuccessfulMoveOperation);
                return;
            }

            // This runs after the destination path checks, so a root folder moved to an invalid
            // destination gets the path error first.
            if (TryBlockRootFolderMove())
                return;

            BasicPlaceholderInfo<FileIdentityV4>? destinationIdentity;
            // Only the destination directory is opened, and only long enough to read its
            // placeholder info. Backup semantics lets a directory handle be opened.
            using (var destinationHandle = new SafeWin32FileHandle(targetDirectory, DesiredAccess.None,
                       FileShare.ReadWrite | FileShare.Delete,
                       overlapped: false, backupSemantics: true)) {
                destinationIdentity = _cloudFilterApi.GetBasicPlaceholderInfo(destinationHandle);
            }

            // A destination with no placeholder info counts as untracked, and the rename is
            // allowed with no permission check.
            if (destinationIdentity == null) {
                _logger.LogDebug("Move destination is untracked, skipping rename");
                RespondOk("untracked destination");
                return;
            }

            // A move is refused only into the shared root journal itself with no mounted root set.
            // Destinations that carry a mounted root go on to the permission check.
            if (destinationIdentity.FileIdentity.JournalId == _journalInfo.SharedRootJournalId &&
                destinationIdentity.FileIdentity.MountedRootJournalId == Guid.Empty) {
                _logger.LogWarning("Preventing move into Shared with Me top-level folder");
                RespondError("move into shared root", new InvalidFileMoveException());
                return;
            }

            _logger.LogDebug("Destination identity: {Identity}", destinationIdentity.FileIdentity);

            // As in the delete check, the mounted root's journal takes priority over the
            // destination's own journal.
            var journalId = destinationIdentity.FileIdentity.MountedRootJournalId != Guid.Empty
                ? destinationIdentity.FileIdentity.MountedRootJournalId
                : destinationIdentity.FileIdentity.JournalId;
            var permissions = await _permissionCache.GetPermissionsAsync(journalId).ConfigureAwait(false);

            // This is stricter than the delete check: any value other than Full, Write or Admin is
            // refused.
            if (permissions is not Permissions.Full and not Permissions.Write and not Permissions.Admin) {
                _logger.LogWarning("Preventing move into read only share directory");
                RespondError("read-only share", new ItemMovedIntoReadOnlyShareLocationException());
                return;
            }

            RespondOk($"approved → `{Input.CallbackData.Parameters.TargetPath}`");
        } catch (Exception ex) {
            // The error response goes out before the rethrow, so the caller still receives the
            // exception.
            RespondError("exception", ex);
            throw;
        }
    }

    /// <summary>
    /// The move is approved before the node is traced, so the remote delete is queued only after
    /// the callback has been answered. If no node is found, the approval stands and nothing is
    /// queued.
    /// </summary>
    private async ValueTask HandleMoveOutOfSyncRoot(CancellationToken ct) {
        if (TryBlockRootFolderMove())
            return;

        _logger.LogDebug("Rename to outside sync root approved for `{Path}`, treating as delete",
            Input.CallbackData.Path);

        RespondOk("move out of sync root");

        // TraceNode returns an operation that is invoked here to resolve the callback identity to
        // a node. That node's Reference and NodeId are what get passed to the coalescer.
        var traceNode = await _nodeOperations.TraceNode(Input.CallbackData.Identity, ct)
            .Operation.Invoke().ConfigureAwait(false);
        var fileNode = traceNode.Node;
        if (fileNode == null) {
            _logger.LogWarning("Could not find node for delete after move out of sync root, skipping");
            return;
        }

        // The enqueue is started before the barrier check and awaited after it. This means the
        // DeleteCoalescerEnqueued point is reached while the enqueue is under way or already done.
        var enqueueTask = _deleteCoalescer.Enqueue(fileNode.Reference, fileNode.NodeId, Input.CallbackData.Path.ToString(),
            Input.CallbackData.FileId);
        await _syncBarrier.CheckAsync(SyncBarrierPoint.DeleteCoalescerEnqueued, ct).ConfigureAwait(false);
        await enqueueTask.ConfigureAwait(false);
    }

    /// <summary>
    /// Checks if the callback path is a root folder and blocks the operation if so.
    /// </summary>
    /// <returns> <c>true</c> if the root folder move was blocked. </returns>
    private bool TryBlockRootFolderMove() {
        // This is the same root test as in the delete callback: JournalId must equal NodeId and
        // also equal one of the two top-level root journals.
        if (Input.CallbackData.Identity.JournalId != Input.CallbackData.Identity.NodeId)
            return false;

        if (Input.CallbackData.Identity.JournalId != _journalInfo.RootJournalId &&
            Input.CallbackData.Identity.JournalId != _journalInfo.SharedRootJournalId)
            return false;

        var isRoot = Input.CallbackData.Identity.JournalId == _journalInfo.RootJournalId;
        _logger.LogWarning("Preventing move of a root folder for journal {Journal}",
            isRoot ? "My Files" : "Shared with me");
        RespondError("root folder protection", new InvalidFileMoveException());
        return true;
    }

    private void RespondOk(string reason) {
        CallbackResponder.RespondToCallback(Input.CallbackData);
        _logger.LogDebug("CB_ACK rename for `{FileId}`: {Reason}", Input.FileId, reason);
    }

    /// <summary>
    /// syncStatus is passed only for the invalid-destination and move-into-root refusals; other
    /// errors leave it null.
    /// </summary>
    private void RespondError(string reason, Exception ex, SyncStatus? syncStatus = null) {
        CallbackResponder.RespondToCallback(Input.CallbackData, ex, syncStatus);
        _logger.LogWarning("CB_NAK rename for `{FileId}`: {Reason}", Input.FileId, reason);
    }
}

/// <summary>
/// Carries the rename callback data, including Flags and TargetPath. It is exposed through
/// IAckRequiredInput as the callback to acknowledge.
/// </summary>
internal record RenameCallbackInput : OperationInput, IAckRequiredInput {
    public required CallbackData<RenameCallbackParameters> CallbackData;

    CallbackData IAckRequiredInput.CallbackDataToAck => CallbackData;

    public override string ToString() => CallbackData.Path.ToString();
}
