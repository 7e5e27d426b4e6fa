/*
 * Runs a remote-node delete job, guarding against deleting a node whose local path now holds
 * something that should survive. The node is traced in the journal first; if it is already gone
 * remotely the operation stops. When a valid item of the same kind (file or directory) still sits
 * at the input path, its identity decides the branch: an item tied to another node lets the delete
 * go ahead and is reconciled afterwards, an unreadable identity retries after two seconds, and
 * anything else is taken as a replacement that is reconciled locally with no remote delete. A
 * delete job that neither succeeds nor fails is retried once; a second such result unmarks the
 * subtree, queues a ReconcileFromRemote and aborts. Thrown and returned failures share one exit,
 * where cancellation becomes a no-op and anything else is rethrown.
 */
using System.IO;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Operations.Local;
using EvriLix.SyncEngine.Operations.Remote;
using IFileOperationWrapper = EvriLix.Shared.Contracts.Wrappers.IO.IFileOperationWrapper;

namespace EvriLix.SyncEngine;

/// <summary>
/// Executes a remote-node delete job and handles local cleanup scenarios (for example, when a file replaces a deleted node).
/// </summary>
/// <param name="jobProcessor">Processes delete-node jobs against the remote backend.</param>
/// <param name="nodeOperations">Traces, unmarks and lists nodes.</param>
/// <param name="fileOperationWrapper">File operations wrapper used to check whether the local item still exists and to inspect its type.</param>
/// <param name="cfApi">Reads placeholder identity of the item occupying the local path.</param>
/// <param name="requestor">Schedules follow-up operations (e.g. reconciliation after delete/replacement file conflicts).</param>
/// <param name="pathHashConverter">Hashes local paths when logging replacement-file events.</param>
internal sealed class DeleteNodeOperation : Operation<DeleteNodeInput>
{
    private readonly IDeleteJobProcessor _jobProcessor;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApiV4 _cfApi;
    private readonly IOperationRequestor _requestor;
    private readonly IPathHashConverter _pathHashConverter;

    public DeleteNodeOperation(
        IDeleteJobProcessor jobProcessor,
        IRalveRiaJournalNodeOperations nodeOperations,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApiV4 cfApi,
        IOperationRequestor requestor,
        IPathHashConverter pathHashConverter,
        ILogger<DeleteNodeOperation> logger)
        : base(logger)
    {
        _jobProcessor = jobProcessor;
        _nodeOperations = nodeOperations;
        _fileOperationWrapper = fileOperationWrapper;
        _cfApi = cfApi;
        _requestor = requestor;
        _pathHashConverter = pathHashConverter;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        // Holds both a failure returned by the job processor and one thrown inside the try, so a
        // single block after it decides between no-op and rethrow.
        Exception? exception = null;
        // Set only on the superseded branch, so the local reconcile for that item runs only after
        // the remote delete has succeeded.
        string? supersededOccupantPath = null;
        try
        {
            var node = await _nodeOperations.TraceNodeRaw(Input.NodeReferenceToDelete.JournalId, Input.NodeId, ct).Operation().ConfigureAwait(false);
            var currentNode = node.Node;
            // A null node means it no longer exists remotely, so there is nothing to delete and no
            // OperationResult is set here.
            if (currentNode is null)
            {
                _logger.LogInformation("Node also deleted remotely, aborting");
                return;
            }

            var path = Input.Path;
            // A null or empty path, or no valid item on disk, skips the occupant checks and goes
            // straight to the remote delete.
            if (!string.IsNullOrEmpty(path) && _fileOperationWrapper.ValidItemExists(path))
            {
                var pathIsDir = _fileOperationWrapper.GetAttributes(path).HasFlag(FileAttributesEx.Directory);
                var nodeIsDir = currentNode.NodeType == NodeType.Directory;
                // Example: a local directory at the path of a file node fails this match, so the
                // remote file is deleted and the directory is left alone.
                if (pathIsDir == nodeIsDir)
                {
                    // For directory nodes InspectOccupant returns NotSuperseded without opening
                    // anything, so a directory at the path always takes the replacement branch.
                    var occupant = InspectOccupant(path, currentNode);
                    if (occupant == OccupantInspection.Superseded)
                    {
                        _logger.LogInformation(
                            "Item belongs to a different node — superseded, proceeding with remote delete [NodeId=`{NodeId}`, FileId=`{FileId}`]",
                            currentNode.NodeId,
                            Input.FileId);
                        supersededOccupantPath = path;
                        // Fall through to the remote deletion (no return).
                    }
                    else if (occupant == OccupantInspection.Inconclusive)
                    {
                        // Occupant identity is unreadable right now (transient open failure such as
                        // sharing violation or an access-denied blip). We cannot tell --
                        // not even whether it is a placeholder -- so treat it as Inconclusive, NOT as a
                        // plain file. Deleting the remote node here would orphan the tracked local copy;
                        // skipping it as a replacement would resurrect it into a duplicate on next reconcile.
                        _logger.LogInformation(
                            "Occupant identity inconclusive, retrying delete later [NodeId=`{NodeId}`, FileId=`{FileId}`]",
                            currentNode.NodeId,
                            Input.FileId);

                        // Transient: back off and retry the delete later.
                        this.OperationResult = OperationResult.RetryLater(
                            "occupant identity inconclusive (transient open failure)",
                            TimeSpan.FromSeconds(2));
                        return;
                    }
                    else
                    {
                        _logger.LogInformation(
                            "File exists, skipping delete and reconciling replacement [NodeId=`{NodeId}`, FileId=`{FileId}`]",
                            currentNode.NodeId,
                            Input.FileId);
                        TriggerReconciliationForReplacementFile(path);
                        return;
                    }
                }
                else
                {
                    _logger.LogDebug("Item at `{Path}` has different type than remote node — proceeding with remote delete", path);
                }
            }

            _logger.LogDebug("Requesting delete job");
            var deleteRequest = new DeleteNodeRequest
            {
                NodeId = Input.NodeId,
                NodeReference = Input.NodeReferenceToDelete,
                FullPath = Input.Path,
            };

            var delete = await _jobProcessor.ProcessRequest(deleteRequest, ct).ConfigureAwait(false);
            // Success false with no Failure is read as a cancelled delete job, and the job is
            // retried exactly once.
            if (!delete.Success && delete.Failure is null)
            {
                _logger.LogInformation("Delete job cancelled, retrying");
                delete = await _jobProcessor.ProcessRequest(deleteRequest, ct).ConfigureAwait(false);
            }

            if (delete.Failure is not null)
            {
                exception = delete.Failure;
            }
            else
            {
                if (!delete.Success)
                {
                    // Reached only when the retry also ended with neither success nor failure. The
                    // subtree is unmarked before the remote reconcile is queued, and Recurse is
                    // set only for directory nodes.
                    await UnmarkSubtree(currentNode, ct).ConfigureAwait(false);
                    _requestor.RequestSpecificOperation(new ReconcileFromRemoteInput { Node = currentNode, Recurse = currentNode.NodeType == NodeType.Directory, ParentOperationId = OperationId });
                    // This exception is caught below and rethrown at the common exit, unless
                    // ExceptionHelper counts it as a cancellation.
                    throw new OperationAbortedException(
                        "delete cancelled by ralveria, unmarked and reconciling from remote");
                }

                if (supersededOccupantPath is not null)
                {
                    TriggerReconciliationForReplacementFile(supersededOccupantPath);
                }
            }
        }
        catch (Exception ex)
        {
            exception = ex;
        }

        if (exception is not null)
        {
            // Cancellations tied to this token, thrown or returned, end as a no-op instead of an
            // error.
            if (ExceptionHelper.IsCancellationException(exception, ct))
            {
                this.OperationResult = OperationResult.NoOp("cancelled");
                return;
            }

            ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }

    /// <summary>
    /// Unmarks depth-first, the node before its children, recursing through ListNodes only for
    /// directory nodes.
    /// </summary>
    private async Task UnmarkSubtree(Node node, CancellationToken ct)
    {
        await _nodeOperations.UnmarkNode(node).ConfigureAwait(false);
        if (node.NodeType != NodeType.Directory)
        {
            return;
        }

        foreach (var child in await _nodeOperations.ListNodes(node).ConfigureAwait(false))
        {
            await UnmarkSubtree(child, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Decides whether the file at the path belongs to a different node. The result is Superseded
    /// only when the placeholder info names another NodeId; a non-placeholder, a matching NodeId, a
    /// missing item or a directory node gives NotSuperseded, and transient IO or access failures
    /// give Inconclusive.
    /// </summary>
    private OccupantInspection InspectOccupant(string diskPath, Node nodeBeingDeleted)
    {
        if (nodeBeingDeleted.NodeType != NodeType.File)
        {
            return OccupantInspection.NotSuperseded;
        }

        // FileNotFoundException and DirectoryNotFoundException derive from IOException, so the
        // missing-item catch must stay ahead of the general IO catch or a vanished file would be
        // reported as Inconclusive.
        try
        {
            // No access rights plus read, write and delete sharing lets the handle open to read
            // placeholder info without blocking other users of the file.
            using var handle = _fileOperationWrapper.OpenHandle(
                diskPath,
                DesiredAccess.None,
                FileShare.Read | FileShare.Write | FileShare.Delete,
                false);

            var info = _cfApi.GetBasicPlaceholderInfo(handle);

            // Null info means the occupant is not a placeholder, so it counts as a replacement
            // file rather than as belonging to another node.
            return info is not null && info.FileIdentity.NodeId != nodeBeingDeleted.NodeId
                ? OccupantInspection.Superseded
                : OccupantInspection.NotSuperseded;
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogDebug(
                ex,
                "Occupant gone while inspecting identity — treating as non-supersede [NodeId=`{NodeId}`, Path=`{Path}`]",
                nodeBeingDeleted.NodeId,
                diskPath);
            // A vanished occupant is NotSuperseded, so the caller still treats the path as a
            // replacement and requests reconciliation, which then meets the missing file.
            return OccupantInspection.NotSuperseded;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Can't tell whether this is a placeholder (so NOT NotSuperseded). Keep it distinct so the
            // delete is retried rather than skipped, which would orphan remote while the local copy stays.
            _logger.LogDebug(
                ex,
                "Occupant identity inconclusive (transient open failure) — will retry [NodeId=`{NodeId}`, Path=`{Path}`]",
                nodeBeingDeleted.NodeId,
                diskPath);
            return OccupantInspection.Inconclusive;
        }
    }

    /// <summary>
    /// Queues a ReconcileFromLocal for whatever item now sits at the path. Failures to reach it are
    /// only logged, so reconciliation problems never fail the delete.
    /// </summary>
    private void TriggerReconciliationForReplacementFile(string path)
    {
        try
        {
            // The file id is read fresh from disk because the item now at the path may not be the
            // one Input.FileId tracked.
            var newFileId = _fileOperationWrapper.GetFileId(path);
            _requestor.RequestSpecificOperation(new ReconcileFromLocalInput
            {
                FileId = newFileId,
                Reason = "DeleteNode replacement",
            });
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // Logs use the hashed form of the path instead of the raw path; the file-not-found
            // catch must stay ahead of the IOException catch because both types derive from it.
            _logger.LogInformation(
                ex,
                "Replacement file vanished before reconciliation could be requested, file: `{Path}`, FileId={FileId}",
                _pathHashConverter.GetHashedPath(path),
                Input.FileId);
        }
        catch (IOException ex)
        {
            _logger.LogInformation(
                ex,
                "Could not open replacement file to trigger reconciliation, file: `{Path}`, FileId={FileId}",
                _pathHashConverter.GetHashedPath(path),
                Input.FileId);
        }
    }
}
