/*
 * Runs an add-node job, which turns a local item into a remote node through the upload processor.
 * A stale-USN check runs first, and when it yields a result that result stands and nothing is
 * uploaded. Otherwise an AddNodeRequest built from the input is awaited, and a failure the
 * processor returns (rather than throws) is sorted by type: cancellation becomes a no-op,
 * throttling a delayed retry, an orphaned remote node a compensating DeleteNode, an oversized file
 * a Failed result, and anything else is rethrown. A successful result for a node that is not a
 * file queues a DirectoryScan tied to this operation.
 */
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.RunState;
using EvriLix.SyncEngine.Core.Snapshot;
using EvriLix.SyncEngine.Operations;
using EvriLix.SyncEngine.Operations.Remote;
using IFileOperationWrapper = EvriLix.Shared.Contracts.Wrappers.IO.IFileOperationWrapper;
using IJournalEntriesTracer = EvriLix.Shared.Contracts.FileSystem.IJournalEntriesTracer;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.CloudFilter.ISyncRootPathProvider;

namespace EvriLix.SyncEngine;

/// <summary>
/// Executes an add-node (placeholder creation) job: converts a local file into a remote placeholder.
/// On success for a directory, a directory scan is requested.
/// </summary>
/// <param name="uploadProcessor">Submits upload/conversion request to the upload queue processor.</param>
/// <param name="operationRequestor">Queues follow-up operations (DirectoryScan, compensating DeleteNode) and pauses on quota errors.</param>
/// <param name="logger">Logs conversion, success, and error events.</param>
internal sealed class AddNodeOperation : Operation<AddNodeInput>
{
    private readonly IUploadJobProcessor _uploadProcessor;
    private readonly IOperationRequestor _operationRequestor;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    private readonly IJournalEntriesTracer _journalTracer;
    private readonly IExceptionHandler<AddNodeOperation> _exceptionHandler;
    private readonly IPlaceholderService _placeholderService;

    public AddNodeOperation(
        IUploadJobProcessor uploadProcessor,
        IOperationRequestor operationRequestor,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        IJournalEntriesTracer journalTracer,
        IExceptionHandler<AddNodeOperation> exceptionHandler,
        IPlaceholderService placeholderService,
        ILogger<AddNodeOperation> logger)
        : base(logger)
    {
        _uploadProcessor = uploadProcessor;
        _operationRequestor = operationRequestor;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _journalTracer = journalTracer;
        _exceptionHandler = exceptionHandler;
        _placeholderService = placeholderService;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        // The stale check needs the file id, and the null-forgiving access assumes the input
        // always carries one. A non-null result means the queued change is out of date, so it is
        // taken as this operation's result and returned early.
        if (UsnChangeFilter.CheckStaleUsn(_pathProvider, _fileOps, _journalTracer, Input.FileId!.Value, Input.Usn) is { } staleResult)
        {
            OperationResult = staleResult;
            return;
        }

        var request = new AddNodeRequest
        {
            FullPath = Input.FullPath,
            FileSystemEntry = Input.FileSystemEntry,
            NodeDestination = Input.NodeDestination,
            Usn = Input.Usn,
        };

        // Failures come back in result.Failure instead of being thrown, so every outcome below is
        // read from the result object.
        var result = await _uploadProcessor.ProcessRequest(request, ct).ConfigureAwait(false);

        if (result.Failure is not null)
        {
            // A cancellation tied to this token is a normal stop, not an error, so it is reported
            // as a no-op instead of rethrown.
            if (ExceptionHelper.IsCancellationException(result.Failure, ct))
            {
                OperationResult = OperationResult.NoOp("cancelled");
                return;
            }

            if (result.Failure is ServiceTemporarilyUnavailableException slowDown)
            {
                // S3 SlowDown: backend throttling, not recoverable now. Reported as an error and retried later.
                _exceptionHandler.HandleAsError(
                    slowDown,
                    "S3 SlowDown during AddNode upload — backend throttling",
                    showMessage: true);

                OperationResult = OperationResult.RetryLater(
                    "Backend temporarily unavailable (S3 SlowDown)",
                    after: TimeSpan.FromSeconds(60));
                return;
            }

            // If ResultNode is null there is nothing remote to delete, so control falls through to
            // the later type checks and, failing those, the rethrow.
            if (result.Failure is MetadataNotWrittenException)
            {
                // The local file vanished after the server committed the node.
                // Issuing a compensating DeleteNode prevents an orphan remote placeholder.
                if (result.ResultNode is { } orphanNode)
                {
                    // ParentOperationId links the compensating delete to this operation, and
                    // FileId and FullPath let the delete recheck the local path before removing
                    // the remote node.
                    _operationRequestor.RequestSpecificOperation(new DeleteNodeInput
                    {
                        NodeReferenceToDelete = orphanNode.Reference,
                        NodeId = orphanNode.NodeId,
                        Path = Input.FullPath,
                        FileId = Input.FileId,
                        ParentOperationId = OperationId,
                    });

                    OperationResult = OperationResult.NoOp("local file vanished after AddNode; compensating DeleteNode dispatched");
                    return;
                }
            }

            if (result.Failure is QuotaExceededException)
            {
                // The pause is requested without returning, so the quota failure still goes on to
                // the size check and the rethrow below.
                _operationRequestor.RequestPause(PauseReason.QuotaExceeded);
            }

            if (result.Failure is DataReaderSizeExceededException)
            {
                // The file is excluded through its pin state and reported as Failed, with no
                // rethrow and no retry.
                _placeholderService.SetExcludedPinState(Input.FileId!.Value);

                OperationResult = OperationResult.Failed(
                    "file exceeds upload size limit");

                return;
            }

            // Capture and Throw rethrow the processor's exception with its original stack trace,
            // so callers see where the upload failed.
            ExceptionDispatchInfo.Capture(result.Failure).Throw();
        }

        // Reaching here means Failure was null, so a false Success is a rejection without an
        // exception; after null requests a retry with no set delay.
        if (!result.Success)
        {
            // Server rejected the request but didn't throw (e.g. name conflict).
            OperationResult = OperationResult.RetryLater(
                "AddNode failed (e.g. name conflict)",
                after: null);
            return;
        }

        if (result.NeedsReReconciliation)
        {
            OperationResult = OperationResult.RetryLater(
                "Placeholder left dirty after AddNode (USN changed mid-flight)",
                after: null);
            return;
        }

        var node = result.ResultNode;

        // A null node or a file node needs no follow-up; every other node type continues to the
        // directory scan.
        if (node is null || node.NodeType == NodeType.File)
        {
            return;
        }

        // The scan covers the contents of the new directory node, which this add operation did not
        // handle.
        _operationRequestor.RequestSpecificOperation(new DirectoryScanInput
        {
            DirectoryNode = node,
            FileId = Input.FileId,
            ParentOperationId = OperationId,
        });
    }
}
