/*
 * Turns the cloud filter's fetch-data callback into a FileDownloadOperationRequest and publishes
 * it for download subscribers. The handler supplies no file data itself. It reads the file id,
 * locker id and mod time from the placeholder identity blob, resolves the full path, and copies
 * the callback keys and correlation vector into a managed CallbackInfo. In trash mode, with a
 * locked key pair, or on any other failure, it publishes nothing and replies through the replier
 * with a failure status for the requested range.
 */
using Microsoft.Extensions.Logging;
using EvriLix.CloudFilter.Interfaces;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using R3;
using System.Threading;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter.CallbackHandlers;

internal class FetchDataCallbackHandler(
    IUnsafeFetchDataCallbackReplier dataReplier,
    IUserKeyPairManager keyPairManager,
    Shared.Contracts.IExceptionHandler<FetchDataCallbackHandler> exceptionHandler,
    ILogger<FetchDataCallbackHandler> logger,
    ISyncProviderStateService syncProviderStateService) : IFetchDataCallbackHandler, IFileDownloadRequestSource, EvriLix.Shared.Contracts.IFileDownloadRequestSource
{
    /// <summary>
    /// Only Handle pushes into this subject. The property exposes it to subscribers.
    /// </summary>
    private readonly Subject<FileDownloadOperationRequest> _downloadOperationSubject = new();

    public Observable<FileDownloadOperationRequest> DownloadOperationRequestObservable =>
        _downloadOperationSubject;

    public unsafe void Handle(
        CF_CALLBACK_INFO cfCallbackInfo,
        CF_CALLBACK_PARAMETERS cfCallbackParameters,
        CancellationToken cancellationToken = default)
    {
        logger.LogDebug("Data callback triggered for {NormalizedPath}", cfCallbackInfo.NormalizedPath);

        var data = cfCallbackParameters.Anonymous.FetchData;

        // This check runs before the try block, so in trash mode the request is failed with
        // CannotAccessCloud and the identity is never read.
        if (syncProviderStateService.State == SyncProviderState.TrashModeEnabled)
        {
            dataReplier.SendFailureResultForFetchData(
                CfOperationStatus.CannotAccessCloud,
                cfCallbackInfo,
                data.RequiredLength,
                data.RequiredFileOffset);
            return;
        }

        try
        {
            // A UserKeyPairLockedException from this call is answered by the first catch, without
            // a warning being logged.
            keyPairManager.EnsureKeyPairUnlocked();
            var fileIdentity = (FileIdentity*)cfCallbackInfo.FileIdentity;
            var fileId = fileIdentity->Id;
            var lockerId = fileIdentity->LockerId;
            var modtime = fileIdentity->ModTime;

            var cfCallbackInfoV4 = new CallbackInfo
            {
                ConnectionKey = (long)cfCallbackInfo.ConnectionKey,
                RequestKey = cfCallbackInfo.RequestKey,
                TransferKey = cfCallbackInfo.TransferKey,
                CorrelationVectorVersion = (sbyte)cfCallbackInfo.CorrelationVector->Version,
                CorrelationVector = cfCallbackInfo.CorrelationVector->Vector.ToByteArray(),
                Path = CloudFilterHelper.ResolveVolumePath(
                    cfCallbackInfo.VolumeDosName.ToString(),
                    cfCallbackInfo.NormalizedPath.ToString()).ToString(),
                FileId = (FileId)cfCallbackInfo.FileId,
                Identity = default
            };

            var request = new FileDownloadOperationRequest
                          {
                              CallbackInfo = cfCallbackInfoV4,
                              RequiredFileOffset = data.RequiredFileOffset,
                              RequiredLength = data.RequiredLength,
                              FileId = fileId,
                              LockerId = lockerId,
                              Modtime = modtime,
                              FileSystemPath = CloudFilterHelper.ResolveVolumePath(
                                  cfCallbackInfo.VolumeDosName.ToString(),
                                  cfCallbackInfo.NormalizedPath.ToString()).ToString()
                          };
            // Subscribers run synchronously here. If one of them throws, the exception reaches the
            // general catch, which fails the fetch.
            _downloadOperationSubject.OnNext(request);
        }
        catch (UserKeyPairLockedException e)
        {
            // The failure status is derived from the lock exception and covers the same offset and
            // length that were requested.
            dataReplier.SendFailureResultForFetchData(
                CloudFilterHelper.StatusFrom(e),
                cfCallbackInfo,
                data.RequiredLength,
                data.RequiredFileOffset);
        }
        catch (Exception e)
        {
            // Any other failure is logged as a warning. The fetch is then failed with a status
            // mapped from that exception.
            exceptionHandler.HandleAsWarning(
                e,
                "Data callback handler failed");
            var status = CloudFilterHelper.StatusFrom(e);
            dataReplier.SendFailureResultForFetchData(
                status,
                cfCallbackInfo,
                data.RequiredLength,
                data.RequiredFileOffset);
        }
    }
}
