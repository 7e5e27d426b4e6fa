/*
 * Logs each request through a named logger: a debug line before sending, an error line for
 * non-success status codes, a debug line on success and a debug line when the request is
 * cancelled. The async and sync paths behave the same.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Services.ApiClient.Handlers;

internal class LoggingHandler : DelegatingHandler
{
    private readonly ILogger _logger;

    /// <summary>
    /// The name becomes the logger category; the factory passes the owning client's full type name.
    /// </summary>
    public LoggingHandler(ILoggerProvider loggerProvider, string loggerName)
    {
        _logger = loggerProvider.CreateLogger(loggerName);
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // skip logging for health check
        if (request.Method == HttpMethod.Head)
        {
            // Both conditions must hold: a HEAD to any other path, or a request with no URI, is
            // logged normally.
            if (request.RequestUri?.AbsolutePath == "/")
            {
                return await base.SendAsync(request, cancellationToken);
            }
        }

        _logger.LogDebug("Firing a {Method} request to `{RequestUri}`", request.Method, request.RequestUri);
        try
        {
            var response = await base.SendAsync(request, cancellationToken);

            // Error statuses are only logged; the response is returned as is and nothing is
            // thrown.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError(
                    "Response from the API ({RequestUri}) doesn't indicate success. Status code: {StatusCode}",
                    request.RequestUri,
                    response.StatusCode);

                return response;
            }

            _logger.LogDebug("`{RequestUri}` ({Method}) responded with {StatusCode}", request.RequestUri, request.Method, response.StatusCode);

            return response;
        }
        catch (TaskCanceledException)
        {
            // Only cancellation is logged and rethrown here; any other exception passes through
            // with no log entry.
            _logger.LogDebug("{Method} request to `{RequestUri}` was cancelled.", request.Method, request.RequestUri);
            throw;
        }
    }

    protected override HttpResponseMessage Send(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // skip logging for health check
        if (request.Method == HttpMethod.Head)
        {
            // Same bypass as the async path; the request goes straight to the inner handler.
            if (request.RequestUri?.AbsolutePath == "/")
            {
                return base.Send(request, cancellationToken);
            }
        }

        _logger.LogDebug("Firing a {Method} request to `{RequestUri}`", request.Method, request.RequestUri);
        try
        {
            var response = base.Send(request, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError(
                    "Response from the API ({RequestUri}) doesn't indicate success. Status code: {StatusCode}",
                    request.RequestUri,
                    response.StatusCode);

                return response;
            }

            _logger.LogDebug("`{RequestUri}` ({Method}) responded with {StatusCode}", request.RequestUri, request.Method, response.StatusCode);

            return response;
        }
        catch (TaskCanceledException)
        {
            // Rethrown so callers still observe the cancellation.
            _logger.LogDebug("{Method} request to `{RequestUri}` was cancelled.", request.Method, request.RequestUri);
            throw;
        }
    }
}
