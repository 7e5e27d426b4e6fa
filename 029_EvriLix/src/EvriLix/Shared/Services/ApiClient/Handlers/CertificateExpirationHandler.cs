/*
 * Watches outgoing requests for TLS failures reported as SecureConnectionError. The first such
 * failure is logged and moves the application into the CertificateExpired state. The original
 * exception is then rethrown, so callers still see the failure.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Services.ApiClient.Handlers;

internal class CertificateExpirationHandler : DelegatingHandler
{
    private readonly IApplicationStateManager _appStateManager;

    private readonly ILogger<CertificateExpirationHandler> _logger;

    /// <summary>
    /// Volatile so that a flag set on one request thread is seen by later requests on other
    /// threads.
    /// </summary>
    private volatile bool _hasFired;

    public CertificateExpirationHandler(
        IApplicationStateManager appStateManager,
        ILogger<CertificateExpirationHandler> logger)
    {
        _appStateManager = appStateManager;
        _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.SecureConnectionError)
        {
            // The filter catches only SecureConnectionError; other request errors propagate
            // untouched.
            await NotifyCertificateExpired(request);
            throw;
        }
    }

    protected override HttpResponseMessage Send(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        try
        {
            return base.Send(request, cancellationToken);
        }
        catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.SecureConnectionError)
        {
            // The sync path starts the notification and rethrows without waiting on its task.
            NotifyCertificateExpired(request);
            throw;
        }
    }

    private async Task NotifyCertificateExpired(HttpRequestMessage request)
    {
        // Later failures return here, so the log entry and the state change happen once per
        // handler instance.
        if (_hasFired)
        {
            return;
        }

        _hasFired = true;

        _logger.LogError(
            "Certificate pinning failure detected for `{Host}`. The application version is likely outdated.",
            request.RequestUri?.Host);

        await _appStateManager.ChangeStateWhenAll(AppState.CertificateExpired);
    }
}
