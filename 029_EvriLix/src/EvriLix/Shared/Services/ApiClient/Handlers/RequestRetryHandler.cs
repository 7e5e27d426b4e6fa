/*
 * Retries a request when sending throws an HttpRequestException that carries no status code. It
 * waits 1, 3 and 5 seconds before the three retries and logs each retry.
 */
using Microsoft.Extensions.Logging;
using Polly;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Services.ApiClient.Handlers;

internal class RequestRetryHandler : DelegatingHandler
{
    /// <summary>
    /// Hosts whose name may appear in retry logs; requests to other hosts are logged without host
    /// or exception.
    /// </summary>
    private static readonly string[] PUBLIC_HOSTS =
    {
        new Uri("https://api.alpha.example/").Host,
        new Uri("https://api.service.example/").Host,
        new Uri("https://staging.api.storage.example/").Host,
        new Uri("https://api.storage.example/").Host,
    };

    private readonly ILogger<RequestRetryHandler> _logger;

    public RequestRetryHandler(ILogger<RequestRetryHandler> logger)
    {
        _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Up to four attempts in all. If the first fails at t=0, the retries start about 1, 4 and
        // 9 seconds later, plus each request's own time; if the last attempt fails, its exception
        // propagates.
        return await Policy.Handle<HttpRequestException>(HasNullStatusCode)
            .WaitAndRetryAsync(new[] { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5) }, (ex, timespan, retryAttempt, context) =>
            {
                OnRetry(request, ex, retryAttempt);
            })
            .ExecuteAsync(() => base.SendAsync(request, cancellationToken));

        // Exceptions that carry a status code are not retried, and neither are plain responses
        // such as a 500, since those are returned rather than thrown.
        static bool HasNullStatusCode(HttpRequestException e) => e.StatusCode == null;
    }

    private void OnRetry(HttpRequestMessage message, Exception ex, int retryAttempt)
    {
        var host = message.RequestUri?.Host;
        if (host is not null && Array.Exists(PUBLIC_HOSTS, value => value == host))
        {
            _logger.LogWarning(
                ex,
                "Failed to send the HTTP request to `{Url}`. Retrying, attempt no. {RetryAttempt}. ",
                host,
                retryAttempt);
        }
        else
        {
            _logger.LogWarning(
                "Failed to send the HTTP request. Retrying, attempt no. {RetryAttempt}. ",
                retryAttempt);
        }
    }
}
