/*
 * Receives the cloud filter's cancel-fetch callback, joins the volume name and normalized path
 * into a full file path, and publishes that path to subscribers. Nothing is answered to the
 * platform here. Failures go to the exception handler instead of back to the caller.
 */
using Microsoft.Extensions.Logging;
using EvriLix.CloudFilter.Interfaces;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared;
using R3;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter.CallbackHandlers;

internal class CancelFetchDataCallbackHandler : ICancelFetchDataCallbackHandler, ICancelFetchDataObservableSource, EvriLix.Shared.Contracts.ICancelFetchDataObservableSource
{
    private readonly Shared.Contracts.IExceptionHandler<CancelFetchDataCallbackHandler> _exceptionHandler;
    private readonly ILogger<CancelFetchDataCallbackHandler> _logger;
    /// <summary>
    /// The subject is shared: Handle produces into it and the property exposes it. AsObservable
    /// hides OnNext from subscribers.
    /// </summary>
    private readonly Subject<string> _subject = new();

    public Observable<string> CancellationRequestsObservable => _subject.AsObservable();

    public CancelFetchDataCallbackHandler(
        ILogger<CancelFetchDataCallbackHandler> logger,
        Shared.Contracts.IExceptionHandler<CancelFetchDataCallbackHandler> exceptionHandler)
    {
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public void Handle(CF_CALLBACK_INFO cfCallbackInfo, CF_CALLBACK_PARAMETERS cfCallbackParameters)
    {
        _logger.LogInformation("Received download cancellation request.");
        try
        {
            var filePath = CloudFilterHelper.ResolveVolumePath(
                cfCallbackInfo.VolumeDosName.ToString(),
                cfCallbackInfo.NormalizedPath.ToString()).ToString();
            // R3 subjects call their observers synchronously, so subscribers run inside this
            // callback on the caller's thread.
            _subject.OnNext(filePath);
        }
        catch (Exception e)
        {
            // Path resolution and subscriber failures both end up here and are reported as errors.
            _exceptionHandler.HandleAsError(e, "Failed to handle the download cancellation callback.");
        }
    }
}
