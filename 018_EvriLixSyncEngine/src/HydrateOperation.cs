/*
 * Hydrates cloud placeholder content for two kinds of request: a fetch callback that someone is
 * waiting on to be answered, and proactive hydration where Input carries no callback. RunCallback
 * takes the path and identity either from the callback, after a drift check, or from a handle it
 * opens itself. The path is then handed to DownloadAsync, which claims the file's content transfer
 * through the requestor, delegates to the download processor and releases the claim afterwards.
 * Results go out through RespondError, MarkAnswered and OperationResult, and the shared
 * HydrateFailureThrottle is cleared on success and fed on failure. Drift and dispatched heals end
 * the run with OperationAbortedException.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed class HydrateOperation(
    IDownloadJobProcessor downloadProcessor,
    ISyncRootPathProvider pathProvider,
    IFileOperationWrapper fileOperationWrapper,
    ICloudFilterApiV4 cloudFilterApi,
    HydrateFailureThrottle failureThrottle,
    IUnsyncableFileTracker unsyncableTracker,
    IPlaceholderHealer placeholderHealer,
    IRalveRiaJournalNodeOperations nodeOperations,
    IOperationRequestor requestor,
    IPathHashConverter pathHashConverter,
    ILogger<HydrateOperation> logger,
    IExceptionHandler<HydrateOperation> exceptionHandler)
    : AckCallbackOperation<HydrateInput>(logger)
{
    private readonly IDownloadJobProcessor _downloadProcessor = downloadProcessor;
    private readonly ISyncRootPathProvider _pathProvider = pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper = fileOperationWrapper;
    private readonly ICloudFilterApiV4 _cloudFilterApi = cloudFilterApi;
    private readonly HydrateFailureThrottle _failureThrottle = failureThrottle;
    private readonly IUnsyncableFileTracker _unsyncableTracker = unsyncableTracker;
    private readonly IPlaceholderHealer _placeholderHealer = placeholderHealer;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations = nodeOperations;
    private readonly IOperationRequestor _requestor = requestor;
    private readonly IPathHashConverter _pathHashConverter = pathHashConverter;
    private readonly IExceptionHandler<HydrateOperation> _exceptionHandler = exceptionHandler;

    // Null for proactive hydration: pin-driven, nobody is waiting on a callback,
    // so there is nothing to ACK or NAK.
    protected override CallbackData CallbackToAnswer => Input.CallbackData;

    protected override string CallbackName => "fetch";

    /// <summary>
    /// With a callback, both values come straight from it, and HealCallbackDrift returns normally
    /// only when no heal is planned. Without one, PrepareProactiveHydration may return null when
    /// the file is throttled or was a 0-byte file hydrated in place, and the run ends without a
    /// download.
    /// </summary>
    protected override async ValueTask RunCallback(CancellationToken ct)
    {
        var callback = Input.CallbackData;
        string path;
        FileIdentityV4 identity;

        if (callback != null)
        {
            _logger.LogDebug("Hydration (callback) of `{Path}` requested by {Process}. Offset: {Offset}, Length: {Length}",
                callback.Path, callback.ProcessInfo?.ImagePath, callback.Parameters.RequiredFileOffset, callback.Parameters.RequiredLength);

            path = callback.Path.ToString();
            identity = callback.Identity;
            await HealCallbackDrift(callback, identity, ct).ConfigureAwait(false);
        }
        else
        {
            // The positional pattern fails only when the nullable tuple is null, so `is not` takes
            // the early return exactly when no transfer is needed.
            if (await PrepareProactiveHydration(ct).ConfigureAwait(false) is not (var healedPath, var healedIdentity))
            {
                return;
            }

            path = healedPath;
            identity = healedIdentity;
        }

        await DownloadAsync(path, identity, callback, ct).ConfigureAwait(false);
    }

    // When the placeholder's embedded metadata no longer matches the journal, NAK the fetch
    // with the drift reason and let the heal rewrite the placeholder.
    private async ValueTask HealCallbackDrift(
        CallbackData<FetchDataCallbackParameters> callback,
        FileIdentityV4 identity,
        CancellationToken ct)
    {
        HealPlan plan;

        // If diagnosis fails, the waiting fetch still gets an error answer before the abort, so
        // nothing is downloaded against metadata that could not be checked.
        try
        {
            plan = await _placeholderHealer.DiagnoseAsync(Input.FileId!.Value, identity, fileSize: callback.FileSize, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, $"Callback hydration diagnosis failed for `{Input.FileId!.Value}`");
            RespondError("diagnosis failed", ex);
            throw new OperationAbortedException("callback hydration diagnosis failed, fetch NAKed");
        }

        // None means the placeholder agrees with the journal, so the callback continues on to the
        // download.
        if (plan.Action == HealPlanAction.None)
        {
            return;
        }

        // The error answer is sent before the heal runs, so the fetch is answered whether or not
        // the heal succeeds.
        RespondError("placeholder metadata drift: " + plan.Reason, new PlaceholderMetadataCorruptException("Placeholder metadata drift: " + plan.Reason));

        // Heal failures are only logged, because the fetch has already been answered and the
        // operation aborts right after either way.
        try
        {
            await _placeholderHealer.ExecuteAsync(Input.FileId!.Value, plan, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Callback heal execution failed for `{FileId}` after NAK", Input.FileId!.Value);
        }

        throw new OperationAbortedException("placeholder metadata corrupt, heal dispatched");
    }

    // Proactive pre-hydration (a pinned folder filling in) shares the path with the callback
    // one: heal a drifted pin before pulling content, then hydrate 0-byte files directly.
    // Returns null when the file needs no transfer.
    private async ValueTask<(string Path, FileIdentityV4 Identity)?> PrepareProactiveHydration(CancellationToken ct)
    {
        var fileId = Input.FileId!.Value;
        _logger.LogDebug("Hydration (proactive) of `{FileId}`", fileId);

        try
        {
            string path;
            FileIdentityV4 identity;

            // The handle asks for no access rights and allows full sharing, since only the path
            // and placeholder info are read. The using block closes it before the heal, and
            // TryHydrateEmptyFile opens its own handle.
            using (var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                path = _fileOperationWrapper.GetFilePathByHandle(handle).ToString();
                // A file without standard placeholder info throws here; the catch below logs that
                // with its HResult and rethrows.
                identity = _cloudFilterApi.GetStandardPlaceholderInfo(handle)?.FileIdentity
                    ?? throw new InvalidOperationException("File for hydration is not a placeholder");
            }

            // The throttle is keyed by file id and identity sequence. A throttled file ends as
            // NoOp with no download and no heal attempt.
            if (_failureThrottle.IsThrottled(fileId, identity.Sequence))
            {
                _logger.LogDebug(
                    "Skipping hydration of `{FileId}`: backing off after repeated failures for sequence {Sequence}",
                    fileId, identity.Sequence);

                OperationResult = OperationResult.NoOp("hydration backoff after repeated failures");
                return null;
            }

            // OperationAbortedException passes the catch filter below, so a dispatched heal is not
            // logged as a setup failure.
            if (await _placeholderHealer.HealAsync(fileId, identity, ct).ConfigureAwait(false) == HealOutcome.Dispatched)
            {
                throw new OperationAbortedException("placeholder heal dispatched, hydration deferred to reconciliation");
            }

            return TryHydrateEmptyFile(fileId, path) ? null : (path, identity);
        }
        catch (Exception ex) when (ex is not OperationAbortedException)
        {
            _logger.LogError(ex, "Proactive hydrate setup failed `{FileId}` (hr=0x{HResult:X8})", fileId, ex.HResult);
            throw;
        }
    }

    /// <summary>
    /// Reopens the file by id and checks its size. Only at size 0 is there no content to fetch, so
    /// the placeholder is hydrated directly and the throttle entry cleared. Any nonzero size
    /// returns false and the caller goes on to download.
    /// </summary>
    private bool TryHydrateEmptyFile(FileId fileId, string path)
    {
        using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete);

        if (_fileOperationWrapper.GetFileSize(handle) != 0)
        {
            return false;
        }

        _logger.LogDebug("0-byte file `{Path}`, hydrating placeholder directly", path);
        _cloudFilterApi.HydratePlaceholder(handle);
        _failureThrottle.Clear(fileId);
        return true;
    }

    private async ValueTask DownloadAsync(
        string path,
        FileIdentityV4 identity,
        CallbackData<FetchDataCallbackParameters>? callback,
        CancellationToken ct)
    {
        // Bool-claim gate: only one hydration may ride a file's transfer at a time.
        var fileId = Input.FileId!.Value;

        // The claim is keyed by file id and this OperationId. A second hydration of the same file
        // fails the claim and stands down instead of starting another transfer.
        if (!_requestor.TryClaimContentTransfer(fileId, OperationId))
        {
            StandDownForRunningTransfer(path);

            // A callback fetch is still owed an answer; the running transfer delivers the content.
            return;
        }

        try
        {
            await TransferAsync(path, identity, callback, ct).ConfigureAwait(false);
        }
        finally
        {
            // Releasing in finally frees the claim even when TransferAsync throws, which it does
            // for non-cancelled failures.
            _requestor.ReleaseContentTransfer(fileId, OperationId);
        }
    }

    /// <summary>
    /// Logs only the hashed path, answers with an error that carries a fixed HRESULT, and records
    /// NoOp so standing down is not counted as a failure.
    /// </summary>
    private void StandDownForRunningTransfer(string path)
    {
        _logger.LogInformation(
            "Hydration of `{Path}` stands down: another hydration is transferring this file",
            _pathHashConverter.GetHashedPath(path));

        RespondError("another hydration is transferring this file", new COMException("Hydration already in progress", unchecked((int)0x80070187)));
        OperationResult = OperationResult.NoOp("another hydration is transferring this file");
    }

    private async ValueTask TransferAsync(
        string path,
        FileIdentityV4 identity,
        CallbackData<FetchDataCallbackParameters>? callback,
        CancellationToken ct)
    {
        _logger.LogDebug("Delegating `{Path}` to download pipeline: nodeId={NodeId}", path, identity.NodeId);

        // CallbackData is passed through as is, so the download pipeline gets null for proactive
        // hydration.
        var request = new DownloadRequest
        {
            FullPath = path,
            Identity = identity,
            CallbackData = callback
        };

        var result = await _downloadProcessor.ProcessRequest(request, ct).ConfigureAwait(false);

        // Success needs both a completed transfer and no failure. Only then is the fetch marked
        // answered and the throttle entry for the file cleared.
        if (result.TransferCompleted && result.Failure == null)
        {
            MarkAnswered("requested range transferred");
            _failureThrottle.Clear(Input.FileId!.Value);
            _logger.LogDebug("Hydration completed for `{Path}`", path);
            return;
        }

        // For example, TransferCompleted false with Failure null produces an IOException naming
        // the hashed path, so every failed result carries an exception.
        var failure = result.Failure ?? new IOException("Download transferred no complete range for `" + _pathHashConverter.GetHashedPath(path) + "`");
        // The error answer is sent before the cancellation check, so every failed transfer answers
        // the fetch.
        RespondError(failure.IsCancellationException() ? "download cancelled" : "download failed", failure);

        // Cancellation ends as NoOp: it is neither recorded in the throttle nor rethrown.
        if (failure.IsCancellationException())
        {
            OperationResult = OperationResult.NoOp("hydration cancelled");
            _logger.LogInformation("Hydration of `{Path}` was cancelled, FileId={FileId}", _pathHashConverter.GetHashedPath(path), Input.FileId);
            return;
        }

        await HandleDownloadFailure(failure, identity, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Every failure is counted in the throttle. When RecordFailure returns true, the file is
    /// reported unsyncable as a permanent hydration failure. The method then ends by rethrowing the
    /// original failure, unless the reread lets an exception escape under cancellation.
    /// </summary>
    private async ValueTask HandleDownloadFailure(Exception failure, FileIdentityV4 identity, CancellationToken ct)
    {
        // Only a refused content reference leads to a journal reread; every other failure just rethrows.
        if (_failureThrottle.RecordFailure(Input.FileId!.Value, identity.Sequence))
        {
            _unsyncableTracker.Report(Input.FileId.Value, UnsyncableReason.PermanentHydrationFailure);
        }

        if (ErrorPolicy.IsReplacedContentReference(failure))
        {
            await RereadJournalEntry(identity, ct).ConfigureAwait(false);
        }

        // ExceptionDispatchInfo rethrows the original exception with its stack trace kept, rather
        // than wrapping it.
        ExceptionDispatchInfo.Capture(failure).Throw();
    }

    /// <summary>
    /// Refreshes the local journal state first so the following heal compares the placeholder
    /// against current journal data. The identity passed in is the one the refused download used.
    /// </summary>
    private async ValueTask RereadJournalEntry(FileIdentityV4 identity, CancellationToken ct)
    {
        _logger.LogInformation(
            "Download of `{FileId}` was refused: the backend has replaced the version at sequence {Sequence}. Re-reading the journal entry",
            Input.FileId!.Value,
            identity.Sequence);

        try
        {
            await _nodeOperations.ForceRefreshLocalState(ct).ConfigureAwait(false);
            await _placeholderHealer.HealAsync(Input.FileId!.Value, identity, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // Reread errors are only logged unless cancellation was requested, so the original
            // download failure is still the one rethrown.
            _logger.LogWarning(ex, "Re-reading the journal entry for `{FileId}` failed", Input.FileId!.Value);
        }
    }
}

/// <summary>
/// A null CallbackData marks proactive hydration. ToString prefers the callback path and otherwise
/// uses FileId.
/// </summary>
internal record HydrateInput : LocalOperationInput
{
    public CallbackData<FetchDataCallbackParameters>? CallbackData = null;

    public override string ToString() => CallbackData?.Path.ToString() ?? FileId!.Value.ToString();
}

// Proactive hydration of a pinned file: nobody is waiting on this, so there is nothing to ACK or NAK.
internal record ProactiveHydrateInput : HydrateInput;

/// <summary>
/// Hides the base field with a required, non-null property that writes into it, so HydrateOperation
/// sees the callback through Input.CallbackData. The same value is exposed as the callback to
/// acknowledge.
/// </summary>
internal record CallbackHydrateInput : HydrateInput, IAckRequiredInput
{
    public new required CallbackData<FetchDataCallbackParameters> CallbackData
    {
        get => base.CallbackData!;
        init => base.CallbackData = value;
    }

    CallbackData IAckRequiredInput.CallbackDataToAck => CallbackData;

    public override string ToString() => CallbackData.Path.ToString();
}
