/*
 * Pushes a local file change to its remote node, with a shortcut for dehydrated files. A stale
 * recorded USN ends the run with the result from UsnChangeFilter. An offline entry that is neither
 * moved nor renamed only has its placeholder identity sequence restamped and marked in sync.
 * Everything else goes to the update job processor, and each failure becomes an OperationResult,
 * or is rethrown. On success it either asks for a retry or queues a directory scan of the
 * resulting node.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.RunState;
using EvriLix.SyncEngine.Core.Snapshot;
using EvriLix.Shared.Contracts;
using ICloudFilterApiV4 = EvriLix.Shared.Contracts.ICloudFilterApiV4;
using IFileOperationWrapper = EvriLix.Shared.Contracts.Wrappers.IO.IFileOperationWrapper;
using IJournalEntriesTracer = EvriLix.Shared.Contracts.FileSystem.IJournalEntriesTracer;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.CloudFilter.ISyncRootPathProvider;
using IUpdateJobProcessor = EvriLix.Shared.Contracts.IUpdateJobProcessor;

namespace EvriLix.SyncEngine.Operations.Remote;

internal sealed class UpdateNodeOperation(
    IUpdateJobProcessor updateProcessor,
    IOperationRequestor operationRequestor,
    ISyncRootPathProvider pathProvider,
    IFileOperationWrapper fileOps,
    IJournalEntriesTracer journalTracer,
    ICloudFilterApiV4 cloudFilterApi,
    IExceptionHandler<UpdateNodeOperation> exceptionHandler,
    IPlaceholderService placeholderService,
    ILogger<UpdateNodeOperation> logger) :
    Operation<UpdateNodeInput>(logger)
{
    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        // FileId is dereferenced with `!` here and below, so inputs must carry one.
        OperationResult? stale = UsnChangeFilter.CheckStaleUsn(pathProvider, fileOps, journalTracer, Input.FileId!.Value, Input.Usn);
        if (stale is not null)
        {
            OperationResult = stale;
            return;
        }

        if (!Input.IsMove && !Input.IsRename && Input.FileSystemEntry.Attributes.HasFlag(FileAttributes.Offline)) // dehydrated stub
        {
            using SafeHandle handle = pathProvider.OpenHandle(Input.FileId!.Value, DesiredAccess.None, FileShare.ReadWrite | FileShare.Delete);

            // Because of short-circuiting, the journal is read only when the USN differs. A
            // differing USN without meaningful changes still goes on to the restamp.
            if (fileOps.GetUsn(handle).Usn != Input.Usn!.Value
                && UsnChangeFilter.HasMeaningfulChanges(journalTracer, Input.FileId!.Value, Input.Usn))
            {
                OperationResult = OperationResult.NoOp("dehydrated + no move/rename — USN changed");
                return;
            }

            // Only Sequence is replaced, taken from the input reference, so the other identity
            // fields stay as they are on disk.
            FileIdentityV4 currentIdentity = cloudFilterApi.GetBasicPlaceholderInfo(handle).FileIdentity;
            currentIdentity.Sequence = Input.Reference.Sequence;

            cloudFilterApi.UpdatePlaceholder(handle, new PlaceholderUpdateData<FileIdentityV4>
            {
                FileIdentity = currentIdentity, UpdateFlags = CfUpdateFlags.UpdateMarkInSync,
            });

            _logger.LogDebug("Re-synced dehydrated file with no move/rename: `{Path}`", Input.FullPath);
            OperationResult = OperationResult.Success("dehydrated + no move/rename — re-synced");

            return;
        }

        // Failures reported in result.Failure and thrown exceptions land in this one variable, so
        // both go through the same handling chain.
        Exception? exception = null;
        RemoteNodeResult? result = null;
        try
        {
            result = await updateProcessor.ProcessRequest(new UpdateNodeRequest
            {
                CurrentPath       = Input.FullPath,
                FileSystemEntry   = Input.FileSystemEntry,
                NodeDestination   = Input.NodeDestination,
                Node              = Input.Node,
                IsMove            = Input.IsMove,
                IsRename          = Input.IsRename,
                Usn               = Input.Usn,
            }, ct).ConfigureAwait(false);

            if (result.Failure is not null)
            {
                exception = result.Failure;
            }
        }
        catch (Exception ex)
        {
            exception = ex;
        }


        if (exception is not null)
        {
            if (exception.IsCancellationException(ct))
            {
                OperationResult = OperationResult.NoOp("cancelled");
                return;
            }

            // Throttling is logged as an error and retried after a fixed 60 seconds.
            if (exception is ServiceTemporarilyUnavailableException sla)
            {
                exceptionHandler.HandleAsError(sla, "S3 SlowDown during UpdateNode upload — backend throttling");
                OperationResult = OperationResult.RetryLater("Backend temporarily unavailable (S3 SlowDown)", TimeSpan.FromSeconds(60));
                return;
            }

            // There is no return here: the pause is requested, and the exception then falls
            // through to the rethrow below.
            if (exception is QuotaExceededException)
            {
                operationRequestor.RequestPause(PauseReason.QuotaExceeded);
            }

            // Oversized files get an excluded pin state and a Failed result instead of an
            // exception.
            if (exception is DataReaderSizeExceededException)
            {
                placeholderService.SetExcludedPinState(Input.FileId!.Value);
                OperationResult = OperationResult.Failed("file exceeds upload size limit");
                return;
            }

            // Capture and Throw keep the original stack trace, including for failures that came
            // back in result.Failure rather than being thrown.
            ExceptionDispatchInfo.Capture(exception)
                                 .Throw();
        }

        if (result?.NeedsReReconciliation is true)
        {
            // No delay is given here, unlike the throttling retry.
            OperationResult = OperationResult.RetryLater("Placeholder left dirty after UpdateNode (USN changed mid-flight)");
            return;
        }

        Node? resultNode = result?.ResultNode;
        // When there is no usable node, the method returns without setting OperationResult.
        if (resultNode is null || resultNode.NodeType == NodeType.None)
            return;

        // The scan gets the resulting node, this input's FileId and this operation's id as its
        // parent.
        operationRequestor.RequestSpecificOperation<DirectoryScanInput>(new DirectoryScanInput
        {
            DirectoryNode     = resultNode,
            FileId            = Input.FileId,
            ParentOperationId = OperationId,
        });
    }
}
