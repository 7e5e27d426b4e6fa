/*
 * Answers a rename callback, approving or refusing the move through the acknowledging base class.
 * A move out of the sync root is approved and treated as a remote delete, after the approval is
 * recorded in the delete register. Other moves are checked in order: destination parent present,
 * destination strictly inside the sync root, source not a protected root folder, destination a
 * tracked placeholder, destination not the shared top-level folder, and destination journal not
 * read-only. The first failing check sends an error and ends the callback, while untracked
 * destinations are approved without further checks.
 */
namespace EvriLix.SyncEngine;

using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using static EvriLix.Shared.Data.RenameCallbackParameters;

internal sealed class RenameCallbackOperation : AckCallbackOperation<RenameCallbackInput>
{
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    private readonly IJournalPermissionCache _permissionCache;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly CascadeDeleteBatcher _deleteBatcher;
    private readonly IDeleteRegister _deleteRegister;
    private readonly ISyncBarrier _syncBarrier;

    public RenameCallbackOperation(
        ICloudFilterApiV4 cloudFilterApi,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        IJournalPermissionCache permissionCache,
        IRalveRiaJournalInfo journalInfo,
        IRalveRiaJournalNodeOperations nodeOperations,
        CascadeDeleteBatcher deleteBatcher,
        IDeleteRegister deleteRegister,
        ISyncBarrier syncBarrier,
        ILogger<RenameCallbackOperation> logger)
        : base(logger)
    {
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _permissionCache = permissionCache;
        _journalInfo = journalInfo;
        _nodeOperations = nodeOperations;
        _deleteBatcher = deleteBatcher;
        _deleteRegister = deleteRegister;
        _syncBarrier = syncBarrier;
    }

    protected override CallbackData CallbackToAnswer => Input.CallbackData;
    protected override string CallbackName => "rename";

    protected override async ValueTask RunCallback(
        CancellationToken ct)
    {
        var flags = Input.CallbackData.Parameters.Flags;

        // Only a move from inside to outside the sync root goes down the delete path; moves from
        // outside in fall through to the destination checks.
        if (flags.HasFlag(RenameFlags.SourceInSyncRoot) && !flags.HasFlag(RenameFlags.TargetInSyncRoot))
        {
            await HandleMoveOutOfSyncRoot(ct).ConfigureAwait(false);
            return;
        }

        var destinationFolder = Input.CallbackData.Parameters.TargetPath.Parent;
        if (destinationFolder.HasValue is false)
        {
            _logger.LogWarning("Preventing turning of directory into root or invalid");
            RespondError("invalid destination", new InvalidFileMoveException(), SyncStatus.FileIssue);
            return;
        }

        var relativePath = Path.GetRelativePath(_pathProvider.GetRootPath().ToString(), destinationFolder.Value.ToString());
        // With root C:\Sync, destination C:\Sync gives "." and C:\Other gives "..\Other", so both
        // a move to the root's top level and one leaving the root are refused.
        if (relativePath == "." || relativePath.StartsWith(".."))
        {
            _logger.LogWarning("Preventing move into sync root directory");
            RespondError("move into sync root", new InvalidFileMoveException(), SyncStatus.FileIssue);
            return;
        }

        // Returns once a refusal has been sent, so no second answer follows.
        if (TryBlockRootFolderMove())
            return;

        BasicPlaceholderInfo<FileIdentityV4>? destinationInfo = null;
        // The handle is only needed to read placeholder info and is closed straight after.
        using (var destinationFolderFileHandle = _fileOps.OpenHandle(destinationFolder.Value, DesiredAccess.None,
            FileShare.ReadWrite | FileShare.Delete))
        {
            destinationInfo = _cloudFilterApi.TryGetBasicPlaceholderInfo(destinationFolderFileHandle);
        }

        // True when no placeholder info came back or the identity binds no node; either way the
        // rename is approved untouched.
        if (destinationInfo?.FileIdentity.BindsNoNode != false)
        {
            _logger.LogDebug("Move destination is untracked, skipping rename");
            RespondOk("untracked destination");
            return;
        }

        // Matches the shared root journal with an empty mounted root journal id, which the log
        // names the Shared with Me top-level folder.
        if (destinationInfo.FileIdentity.JournalId == _journalInfo.SharedRootJournalId
            && destinationInfo.FileIdentity.MountedRootJournalId == Guid.Empty)
        {
            _logger.LogWarning("Preventing move into Shared with Me top-level folder");
            RespondError("move into shared root", new InvalidFileMoveException(), null);
            return;
        }

        _logger.LogDebug("Destination identity: {Identity}", destinationInfo.FileIdentity);

        // A non-empty mounted root journal id takes precedence over the node's own journal id for
        // the permission lookup.
        var destinationJournalId = destinationInfo.FileIdentity.MountedRootJournalId != Guid.Empty
            ? destinationInfo.FileIdentity.MountedRootJournalId
            : destinationInfo.FileIdentity.JournalId;

        var permissions = await _permissionCache.GetPermissionsAsync(destinationJournalId).ConfigureAwait(false);
        // Only Read is refused here.
        if (permissions is Permissions.Read)
        {
            _logger.LogWarning("Preventing move into read only share directory");
            RespondError("read-only share", new ItemMovedIntoReadOnlyShareLocationException(), null);
            return;
        }

        RespondOk($"approved → `{Input.CallbackData.Parameters.TargetPath}`");
    }

    private async ValueTask HandleMoveOutOfSyncRoot(
        CancellationToken ct)
    {
        if (TryBlockRootFolderMove())
            return;

        _logger.LogDebug("Rename to outside sync root approved for `{Path}`, treating as delete", Input.CallbackData.Path);
        // The approval is recorded and the callback answered before the node is traced, so the
        // rename is not held up by the remote lookup.
        _deleteRegister.RecordApproval(Input.CallbackData.FileId, DeleteOrigin.MovedOutOfSyncRoot);
        RespondOk("move out of sync root");

        var node = (await _nodeOperations.TraceNode(Input.CallbackData.Identity, ct).Operation().ConfigureAwait(false)).Node;
        // With no node found, the move stays approved and nothing is deleted remotely.
        if (node is null)
        {
            _logger.LogWarning("Could not find node for delete after move out of sync root, skipping");
            return;
        }

        _deleteBatcher.Enqueue(node, Input.CallbackData.Path.ToString(), Input.CallbackData.FileId,
            DeleteOrigin.MovedOutOfSyncRoot);

        // The barrier check at BeforePhaseOnApiDelete runs after the delete is queued.
        await _syncBarrier.CheckAsync(SyncBarrierPoint.BeforePhaseOnApiDelete, ct).ConfigureAwait(false);
    }

    private bool TryBlockRootFolderMove()
    {
        // Only an identity whose node id equals its journal id, and whose journal is the My Files
        // or shared root journal, is refused; true tells the caller an error was already sent.
        if (Input.CallbackData.Identity.JournalId != Input.CallbackData.Identity.NodeId)
            return false;

        if (Input.CallbackData.Identity.JournalId != _journalInfo.RootJournalId
            && Input.CallbackData.Identity.JournalId != _journalInfo.SharedRootJournalId)
            return false;

        var isMyFiles = Input.CallbackData.Identity.JournalId == _journalInfo.RootJournalId;
        _logger.LogWarning("Preventing move of a root folder for journal {Journal}", isMyFiles ? "My Files" : "Shared with me");
        RespondError("root folder protection", new InvalidFileMoveException(), null);
        return true;
    }
}
