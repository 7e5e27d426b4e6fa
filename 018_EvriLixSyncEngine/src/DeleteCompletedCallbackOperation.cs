/*
 * Handles notice that a local delete has finished by deciding whether the matching remote node
 * should be deleted. It records the completion and clears any unsyncable mark for the file, then
 * traces the file's identity to a live node. With no live node, nothing is deleted remotely, and a
 * node-less file prompts a reconcile of its parent folder. Excluded names, paths the path provider
 * reports as in root, and files listed by the excluded-delete ledger are skipped. Anything else
 * goes to the cascade delete batcher.
 */
namespace EvriLix.SyncEngine;

using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

internal sealed class DeleteCompletedCallbackOperation : Operation<DeleteCompletedCallbackInput>
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly CascadeDeleteBatcher _deleteBatcher;
    private readonly IDeleteRegister _deleteRegister;
    private readonly IUnsyncableFileTracker _unsyncableTracker;
    private readonly ExcludedDeleteLedger _excludedDeletes;
    private readonly IFileOperationWrapper _fileOps;
    private readonly IOperationRequestor _requestor;

    public DeleteCompletedCallbackOperation(
        ISyncRootPathProvider pathProvider,
        IRalveRiaJournalNodeOperations nodeOperations,
        CascadeDeleteBatcher deleteBatcher,
        IDeleteRegister deleteRegister,
        IUnsyncableFileTracker unsyncableTracker,
        ExcludedDeleteLedger excludedDeletes,
        IFileOperationWrapper fileOps,
        IOperationRequestor requestor,
        ILogger<DeleteCompletedCallbackOperation> logger)
        : base(logger)
    {
        _pathProvider = pathProvider;
        _nodeOperations = nodeOperations;
        _deleteBatcher = deleteBatcher;
        _deleteRegister = deleteRegister;
        _unsyncableTracker = unsyncableTracker;
        _excludedDeletes = excludedDeletes;
        _fileOps = fileOps;
        _requestor = requestor;
    }

    protected override async ValueTask StartImpl(
        CancellationToken ct)
    {
        var data = Input.CallbackData;

        // A close-deleted callback whose path is no longer the sync root or inside it is ignored
        // here; the log says the later delete completion handles it.
        if (data.CallbackType == CallbackType.CloseDeleted && !IsUnderSyncRoot(data.Path))
        {
            _logger.LogDebug("Close-deleted `{FileId}` left the sync root — deferring to the delete completion", data.FileId);
            return;
        }

        // The completion is recorded and the unsyncable mark cleared before any early return
        // below, so skipped and node-less deletes still update both.
        _deleteRegister.RecordCompletion(data.FileId);
        _unsyncableTracker.Clear(data.FileId);

        var traced = await _nodeOperations.TraceNode(data.Identity, ct).Operation().ConfigureAwait(false);
        // A traced node that is not alive counts the same as no node.
        var node = traced.IsAlive ? traced.Node : null;
        if (node is null)
        {
            _logger.LogDebug("Node already gone remotely for `{FileId}` — nothing to delete", data.FileId);
            ReconcileNodeThatLostItsFile(data);
            return;
        }
        if (NamePatterns.IsExcludedName(data.Path.Name)
            || _pathProvider.IsInRoot(data.Path)
            || _excludedDeletes.WasExcluded(data.FileId))
        {
            _logger.LogInformation("Excluded file deleted — skipping remote delete for `{FileId}`", data.FileId);
            return;
        }

        // Origin CallbackWitnessed tags this delete as seen through the completion callback,
        // unlike MovedOutOfSyncRoot used by the rename path.
        _deleteBatcher.Enqueue(node, data.Path.ToString(), data.FileId, DeleteOrigin.CallbackWitnessed);
    }

    /// <summary>
    /// A deleted file bound to no node cannot be deleted remotely, so the parent
    /// is reconciled to re-offer what it held.
    /// </summary>
    private void ReconcileNodeThatLostItsFile(CallbackData data)
    {
        if (!data.Identity.BindsNoNode)
            return;

        // A path with no parent has no folder to reconcile.
        var parentPath = data.Path.Parent;
        if (parentPath is null)
            return;

        FileId parentFileId;
        try
        {
            parentFileId = _fileOps.GetFileId(parentPath.Value);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Parent gone too, or not reachable right now.
            _logger.LogDebug(ex, "Parent `{ParentPath}` unreadable after `{FileId}` was deleted", parentPath, data.FileId);
            return;
        }

        _logger.LogDebug(
            "Excluded file `{FileId}` deleted — reconciling parent `{ParentFileId}` to re-offer what it held",
            data.FileId, parentFileId);
        // The parent is reconciled as a directory, with this operation's id passed along with the
        // request.
        _requestor.RequestSpecificOperation<ReconcileFromLocalInput>(
            new ReconcileFromLocalInput
            {
                FileId = parentFileId,
                IsDirectory = true,
                Reason = "excluded local file deleted",
            },
            OperationId);
    }

    /// <summary>
    /// True for the root itself or any path under it; the root path matches by equality alone.
    /// </summary>
    private bool IsUnderSyncRoot(LocalPath path)
        => path == _pathProvider.GetRootPath() || path.IsUnder(_pathProvider.GetRootPath());
}
