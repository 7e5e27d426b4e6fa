/*
 * Hydrates a cloud placeholder, either to answer a fetch-data callback or proactively from a file
 * id. StartImpl picks the branch by whether the input carries callback data. The callback branch
 * first checks the placeholder for metadata drift and answers the fetch with an error if a heal is
 * needed. The proactive branch opens the file to learn its path and identity, then applies the
 * failure throttle, a heal attempt and a 0-byte shortcut. Whatever survives ends in DownloadAsync,
 * which hands the work to the download pipeline and then clears or records entries in the shared
 * failure throttle.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.Services;
using IDownloadJobProcessor = EvriLix.Shared.Contracts.IDownloadJobProcessor;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.SyncEngine.Operations.Local;

internal sealed class HydrateOperation : Operation<HydrateInput>
{
    private readonly IDownloadJobProcessor downloadProcessor;
    private readonly ISyncRootPathProvider pathProvider;
    private readonly IFileOperationWrapper fileOperationWrapper;
    private readonly ICloudFilterApiV4 cloudFilterApi;
    /// <summary>
    /// Shared backoff state. A failure is recorded per file id and identity sequence after a failed
    /// download, checked before proactive hydration, and cleared per file id after a success or a
    /// 0-byte hydration.
    /// </summary>
    private readonly HydrateFailureThrottle failureThrottle;
    private readonly IPlaceholderHealer placeholderHealer;
    private readonly IPathHashConverter pathHashConverter;
    private readonly IExceptionHandler<HydrateOperation> exceptionHandler;

    public HydrateOperation(
        IDownloadJobProcessor downloadProcessor,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApiV4 cloudFilterApi,
        HydrateFailureThrottle failureThrottle,
        IPlaceholderHealer placeholderHealer,
        IPathHashConverter pathHashConverter,
        ILogger<HydrateOperation> logger,
        IExceptionHandler<HydrateOperation> exceptionHandler)
        : base(logger)
    {
        this.downloadProcessor = downloadProcessor;
        this.pathProvider = pathProvider;
        this.fileOperationWrapper = fileOperationWrapper;
        this.cloudFilterApi = cloudFilterApi;
        this.failureThrottle = failureThrottle;
        this.placeholderHealer = placeholderHealer;
        this.pathHashConverter = pathHashConverter;
        this.exceptionHandler = exceptionHandler;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        CallbackData<FetchDataCallbackParameters>? callback = Input.CallbackData;
        string path;
        FileIdentityV4 identity;

        // Callback data decides the branch. A callback hydration takes path and identity straight
        // from the callback, while a proactive one has to open the file to find them.
        if (callback is not null)
        {
            this._logger.LogDebug(
                "Hydration (callback) of `{Path}` requested by {Process}. Offset: {Offset}, Length: {Length}",
                callback.Path, callback.ProcessInfo?.ImagePath, callback.Parameters.RequiredFileOffset,
                callback.Parameters.RequiredLength);

            path = callback.Path.ToString();
            identity = callback.Identity;

            // True means the callback has already been answered and OperationResult set, so no
            // download is started.
            if (await this.TryHealCallbackDrift(callback, identity, ct).ConfigureAwait(false))
            {
                return;
            }
        }
        else
        {
            (string, FileIdentityV4)? prepared = await this.PrepareProactiveHydration(ct).ConfigureAwait(false);
            if (prepared is null)
            {
                return;
            }

            (path, identity) = prepared.Value;
        }

        // Both branches meet here; callback is null on the proactive branch.
        await this.DownloadAsync(path, identity, callback, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns true when the operation ends here with the callback answered by an error. Returns
    /// false only when diagnosis finds nothing to heal, and then the callback is left unanswered
    /// here.
    /// </summary>
    private async ValueTask<bool> TryHealCallbackDrift(
        CallbackData<FetchDataCallbackParameters> callback,
        FileIdentityV4 identity,
        CancellationToken ct)
    {
        HealPlan plan;
        try
        {
            // Diagnosis uses the input's file id together with the identity and file size reported
            // by the callback.
            plan = await this.placeholderHealer
                .DiagnoseAsync(this.Input.FileId.Value, identity, callback.FileSize, ct)
                .ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // A failed diagnosis still has to answer the pending callback, so the fetch is NAKed
            // with the diagnosis exception and no download is attempted.
            this.exceptionHandler.HandleAsError(exception, $"Callback hydration diagnosis failed for `{this.Input.FileId.Value}`");
            CallbackResponder.RespondToCallback(callback, exception);
            this.OperationResult = OperationResult.Abort("callback hydration diagnosis failed, fetch NAKed");
            return true;
        }

        if (plan.Action == HealAction.None)
        {
            return false;
        }

        // The NAK is sent before the heal runs, so the waiting fetch is answered even if
        // ExecuteAsync throws or takes long.
        CallbackResponder.RespondToCallback(
            callback,
            new PlaceholderMetadataCorruptException($"Placeholder metadata drift: {plan.Reason}"));

        try
        {
            await this.placeholderHealer.ExecuteAsync(this.Input.FileId.Value, plan, ct).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // A heal failure is only logged, because the callback has already been answered and
            // the result below is Abort either way.
            this._logger.LogWarning(
                exception,
                "Callback heal execution failed for `{FileId}` after NAK",
                this.Input.FileId.Value);
        }

        this.OperationResult = OperationResult.Abort("placeholder metadata corrupt, heal dispatched");
        return true;
    }

    /// <summary>
    /// Opens the placeholder and, in the same breath, resolves where it is.
    /// Returns <see langword="null"/> when the operation has already completed on
    /// its own terms (throttled, heal dispatched, or the 0-byte fast path).
    /// </summary>
    private async ValueTask<(string Path, FileIdentityV4 Identity)?> PrepareProactiveHydration(CancellationToken ct)
    {
        FileId fileId = this.Input.FileId.Value;
        this._logger.LogDebug("Hydration (proactive) of `{FileId}`", fileId);

        try
        {
            string path;
            FileIdentityV4 identity;

            // The handle is opened on the reparse point itself, with no data access and full
            // sharing so it does not block other users of the file. It is disposed before
            // throttling or healing runs.
            using (SafeHandle handle = this.pathProvider.OpenHandle(
                fileId,
                DesiredAccess.None,
                FileShare.Read | FileShare.Write | FileShare.Delete,
                openReparsePoint: true,
                throwOnError: false))
            {
                path = this.fileOperationWrapper.GetFilePathByHandle(handle).ToString();
                // A file without standard placeholder info cannot be hydrated; the throw lands in
                // the catch below, which logs it and rethrows.
                StandardPlaceholderInfo<FileIdentityV4> placeholderInfo = this.cloudFilterApi.GetStandardPlaceholderInfo(handle)
                                                                          ?? throw new InvalidOperationException("File for hydration is not a placeholder");
                identity = placeholderInfo.FileIdentity;
            }

            // The check uses the identity sequence read just above, the same kind of value
            // HandleDownloadFailure records after a failed download.
            if (this.failureThrottle.IsThrottled(fileId, identity.Sequence))
            {
                this._logger.LogDebug(
                    "Skipping hydration of `{FileId}`: backing off after repeated failures for sequence {Sequence}",
                    fileId,
                    identity.Sequence);

                this.OperationResult = OperationResult.NoOp("hydration backoff after repeated failures");
                return null;
            }

            // Only a Dispatched outcome stops the hydration; any other outcome falls through to
            // the size check.
            if (await this.placeholderHealer.HealAsync(fileId, identity, ct).ConfigureAwait(false) == HealOutcome.Dispatched)
            {
                this.OperationResult = OperationResult.Abort("placeholder heal dispatched, hydration deferred to reconciliation");
                return null;
            }

            if (this.TryHydrateEmptyFile(fileId, path))
            {
                return null;
            }

            return (path, identity);
        }
        catch (Exception exception)
        {
            // X8 prints the HRESULT as eight hex digits, so -1 shows as 0xFFFFFFFF; the bare throw
            // keeps the original exception and stack.
            this._logger.LogError(
                exception,
                "Proactive hydrate setup failed `{FileId}` (hr=0x{HResult:X8})",
                fileId,
                exception.HResult);
            throw;
        }
    }

    /// <summary>
    /// Opens a fresh reparse-point handle because the earlier one is already disposed. When the
    /// size reads 0 there is nothing to download, so the placeholder is hydrated in place through
    /// the cloud filter API and the throttle is cleared. Any other size returns false.
    /// </summary>
    private bool TryHydrateEmptyFile(FileId fileId, string path)
    {
        using SafeHandle reparseHandle = this.pathProvider.OpenHandle(
            fileId,
            DesiredAccess.None,
            FileShare.Read | FileShare.Write | FileShare.Delete,
            openReparsePoint: true,
            throwOnError: false);

        if (this.fileOperationWrapper.GetFileSize(reparseHandle) != 0)
        {
            return false;
        }

        this._logger.LogDebug("0-byte file `{Path}`, hydrating placeholder directly", path);
        this.cloudFilterApi.HydratePlaceholder(reparseHandle);
        this.failureThrottle.Clear(fileId);
        return true;
    }

    private async ValueTask DownloadAsync(
        string path,
        FileIdentityV4 identity,
        CallbackData<FetchDataCallbackParameters>? callback,
        CancellationToken ct)
    {
        this._logger.LogDebug("Delegating `{Path}` to download pipeline: nodeId={NodeId}", path, identity.NodeId);

        // The request carries the callback when there is one, so callback and proactive hydration
        // share one pipeline.
        DownloadResult downloadResult = await this.downloadProcessor.ProcessRequest(
                new DownloadRequest
                {
                    FullPath = path,
                    Identity = identity,
                    CallbackData = callback,
                },
                ct)
            .ConfigureAwait(false);

        // The download pipeline reports failure by returning the exception rather
        // than throwing
        if (downloadResult.Failure is null)
        {
            this.failureThrottle.Clear(this.Input.FileId.Value);
            this._logger.LogDebug("Hydration completed for `{Path}`", path);
            return;
        }

        // Cancellation is neither recorded in the throttle nor rethrown, so it never counts toward
        // backoff; the path is logged only in hashed form.
        if (downloadResult.Failure.IsCancellationException())
        {
            this._logger.LogInformation(
                "Hydration of `{Path}` was cancelled, FileId={FileId}",
                this.pathHashConverter.GetHashedPath(path),
                this.Input.FileId);

            return;
        }

        this.HandleDownloadFailure(downloadResult.Failure, identity);
    }

    /// <summary>
    /// Records the failure against the sequence that was being hydrated. It then rethrows the
    /// pipeline's exception through ExceptionDispatchInfo, so the original stack trace is kept.
    /// </summary>
    private void HandleDownloadFailure(Exception failure, FileIdentityV4 identity)
    {
        this.failureThrottle.RecordFailure(this.Input.FileId.Value, identity.Sequence);
        ExceptionDispatchInfo.Capture(failure).Throw();
    }
}


/// <summary>
/// CallbackData is null for proactive hydration. ToString reports the callback path when one is
/// present, otherwise the file id.
/// </summary>
internal record HydrateInput : LocalOperationInput
{
    public CallbackData<FetchDataCallbackParameters>? CallbackData;

    public override string ToString()
    {
        return this.CallbackData?.Path.ToString() ?? this.FileId.Value.ToString();
    }
}

/// <summary>
/// Adds no members, so its CallbackData stays null and StartImpl takes the proactive branch unless
/// the field is set.
/// </summary>
internal record ProactiveHydrateInput : HydrateInput;

internal record CallbackHydrateInput : HydrateInput, IAckRequiredInput
{
    /// <summary>
    /// Hides the base field with a required property whose init writes that base field. StartImpl
    /// reads Input.CallbackData through HydrateInput, so it still sees the same value.
    /// </summary>
    public required new CallbackData<FetchDataCallbackParameters> CallbackData
    {
        get => base.CallbackData!;
        init => base.CallbackData = value;
    }

    /// <summary>
    /// Exposes the same callback through IAckRequiredInput so it can be acknowledged.
    /// </summary>
    CallbackData IAckRequiredInput.CallbackDataToAck => this.CallbackData;

    public override string ToString()
    {
        return this.CallbackData.Path.ToString();
    }
}
