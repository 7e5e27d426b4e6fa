/*
 * Pushes one local item's change to the backend. It first drops the task if the item is gone or
 * its journal USN has moved past the task's target. A dehydrated placeholder with a plain content
 * edit is only re-marked in sync rather than uploaded. Any other change goes to the update
 * processor, whose failures are sorted into cancellation, throttling, quota, size-limit and
 * rethrown cases. A placeholder left dirty is retried. A directory result is followed by a
 * directory scan request.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed class UpdateNodeOperation : Operation<UpdateNodeInput>, IExclusiveItemPush
{
    private readonly IUpdateJobProcessor _updateProcessor;
    private readonly IOperationRequestor _operationRequestor;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    private readonly IJournalEntriesTracer _journalTracer;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly IExceptionHandler<UpdateNodeOperation> _exceptionHandler;
    private readonly IPlaceholderService _placeholderService;

    public UpdateNodeOperation(IUpdateJobProcessor updateProcessor, IOperationRequestor operationRequestor,
        ISyncRootPathProvider pathProvider, IFileOperationWrapper fileOps,
        IJournalEntriesTracer journalTracer, ICloudFilterApiV4 cloudFilterApi,
        IExceptionHandler<UpdateNodeOperation> exceptionHandler, IPlaceholderService placeholderService,
        ILogger<UpdateNodeOperation> logger) : base(logger)
    {
        _updateProcessor = updateProcessor;
        _operationRequestor = operationRequestor;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _journalTracer = journalTracer;
        _cloudFilterApi = cloudFilterApi;
        _exceptionHandler = exceptionHandler;
        _placeholderService = placeholderService;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        // Skip if the file is missing or its journal usn has moved past this
        // task's target usn.
        var usnGuard = UsnChangeFilter.CheckStaleUsn(_pathProvider, _fileOps, _journalTracer,
            Input.FileId!.Value, Input.Usn);
        // A non-null guard result ends the operation before any handle is opened.
        if (usnGuard is not null) { OperationResult = usnGuard; return; }

        // Dehydrated placeholder with a plain content edit (no move/rename):
        // re-sync the placeholder instead of uploading, as long as the local
        // USN hasn't meaningfully moved past the one we intended to update to.
        var isDehydratedPlaceholder =
            (Input.FileSystemEntry.Attributes & NativeFileAttributes.Offline) != 0;
        // Takes this path only when the Offline attribute is set and the input is neither a move
        // nor a rename.
        if (!Input.IsMove && !Input.IsRename && isDehydratedPlaceholder)
        {
            // The handle asks for no access rights but shares read, write and delete, so other
            // openers are not blocked. The using declaration closes it when this block ends.
            using var pinStateHandle = _pathProvider.OpenHandle(Input.FileId!.Value, DesiredAccess.None,
                FileShare.Read | FileShare.Write | FileShare.Delete);
            var pinStateLiveUsn = _fileOps.GetUsn(pinStateHandle).Usn;
            // Proceeds either when the live USN exactly equals the target or when the journal
            // shows no meaningful change since the target. For example, a target of 500 and a live
            // USN of 500 passes on the first test alone.
            if (pinStateLiveUsn == Input.Usn.Value
                || !UsnChangeFilter.HasMeaningfulChanges(_journalTracer, Input.FileId!.Value, Input.Usn))
            {
                var basicInfo = _cloudFilterApi.GetBasicPlaceholderInfo(pinStateHandle);
                var identity = basicInfo.FileIdentity;
                // Only the sequence is replaced, taken from the node's reference. The rest of the
                // identity is kept from the placeholder's current info.
                identity.Sequence = Input.Node.Reference.Sequence;
                _cloudFilterApi.UpdatePlaceholder(pinStateHandle, new PlaceholderUpdateData<FileIdentityV4>
                {
                    FileIdentity = identity,
                    UpdateFlags = CfUpdateFlags.MarkInSync,
                });
                _logger.LogDebug("Re-synced dehydrated file with no move/rename: `{Path}`", Input.FullPath);
                OperationResult = OperationResult.Success("dehydrated + no move/rename — re-synced");
                return;
            }
            // The USN moved with meaningful changes, so the dehydrated file is neither re-synced
            // nor uploaded.
            OperationResult = OperationResult.NoOp("dehydrated + no move/rename — USN changed");
            return;
        }

        // A failure returned in the result and a thrown exception both land in this one variable,
        // so a single block below sorts them.
        Exception? exception = null;
        RemoteNodeResult? result = null;
        try
        {
            result = await _updateProcessor.ProcessRequest(new UpdateNodeRequest
            {
                CurrentPath = Input.FullPath,
                FileSystemEntry = Input.FileSystemEntry,
                NodeDestination = Input.NodeDestination,
                Node = Input.Node,
                IsMove = Input.IsMove,
                IsRename = Input.IsRename,
                Usn = Input.Usn
            }, ct).ConfigureAwait(false);

            if (result.Failure != null)
            {
                exception = result.Failure;
            }
        }
        catch (Exception e)
        {
            exception = e;
        }

        if (exception != null)
        {
            // A cancellation means "this op was asked to shut down",
            // not "the upload failed".
            if (ExceptionHelper.IsCancellationException(exception, ct))
            {
                // No retry or error is reported for a cancelled operation.
                OperationResult = OperationResult.NoOp("cancelled");
                return;
            }

            // Backend throttled (S3 SlowDown): retry after a delay so the
            // backend has time to recover.
            if (exception is ServiceTemporarilyUnavailableException serviceUnavailable)
            {
                // The user is notified, and the 60-second delay below spaces out the next attempt.
                _exceptionHandler.HandleAsError(serviceUnavailable,
                    "S3 SlowDown during UpdateNode upload — backend throttling", shouldShowNotification: true);
                OperationResult = OperationResult.RetryLater(
                    "Backend temporarily unavailable (S3 SlowDown)", TimeSpan.FromSeconds(60));
                return;
            }

            if (exception is QuotaExceededException)
            {
                // Requests a pause without returning, so control falls through and the exception
                // is still rethrown below.
                _operationRequestor.RequestPause(PauseReason.QuotaExceeded);
            }

            if (exception is DataReaderSizeExceededException)
            {
                // Setting the excluded pin state and failing with a terminal kind means the
                // oversized file is not attempted again by this path.
                _placeholderService.SetExcludedPinState(Input.FileId!.Value);
                OperationResult = OperationResult.Failed("file exceeds upload size limit",
                    FailureKind.Terminal);
                return;
            }

            // Rethrowing through ExceptionDispatchInfo keeps the original stack trace instead of
            // starting a new one here.
            ExceptionDispatchInfo.Capture(exception).Throw();
        }

        // The placeholder was left dirty: a fresh attempt may succeed.
        if (result?.NeedsReReconciliation == true)
        {
            // Requests a retry with a null delay instead of a fixed interval.
            OperationResult = OperationResult.RetryLater(
                "Placeholder left dirty after UpdateNode (USN changed mid-flight)", null);
            return;
        }

        var resultNode = result?.ResultNode;
        if (resultNode is null || resultNode.NodeType == NodeType.File)
        {
            // No follow-up scan for files or when no node was returned.
            return;
        }

        // Only directory results reach here. The new scan is tied to this operation through
        // ParentOperationId, and this path sets no result of its own.
        _operationRequestor.RequestSpecificOperation(new DirectoryScanInput
        {
            DirectoryNode = resultNode,
            FileId = Input.FileId,
            ParentOperationId = OperationId
        });
    }
}

internal record UpdateNodeInput : LocalOperationInput
{
    public required string FullPath;
    public required FileSystemEntry FileSystemEntry;
    public required NodeDestination NodeDestination;
    public required Usn Usn;
    public required bool IsMove;
    public required bool IsRename;

    public required Node Node;

    /// <summary>
    /// Only the full path is shown when the input is turned into text.
    /// </summary>
    public override string ToString() => FullPath;
}
