/*
 * Downloads text over HTTP with retries. On each attempt it asks the URL provider for a server,
 * splices that server's host, port and scheme into the requested URL, and limits the call with
 * that server's timeout. Transient HTTP errors, 404s, DNS failures and cancellations are retried.
 * What is left after the retries becomes a failed Result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using Polly;
using Polly.Extensions.Http;
using Polly.Retry;

namespace EvriLix.FeatureToggle.Resiliency
{
    [AppScope(Scope.Logon)]
    public class ResiliencyHandler : IResiliencyHandler
    {
        /// <summary>
        /// These are retries after the first attempt, so up to five calls are made, with 2 seconds
        /// of fixed pauses between them in total.
        /// </summary>
        private const int RetryCount = 4;
        private static readonly TimeSpan RetrySleepDuration = TimeSpan.FromMilliseconds(500);

        private readonly IResiliencyUrlProvider _resiliencyUrlProvider;
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;

        private readonly Lazy<HttpClient> _client = new(() => new HttpClient());

        private readonly IMelranexLogger? _logger = MelranexLoggerInitializer.GetInstance();

        public ResiliencyHandler(IResiliencyUrlProvider urlProvider)
        {
            _resiliencyUrlProvider = urlProvider;
            _retryPolicy = HttpPolicyExtensions.HandleTransientHttpError()
                .OrResult(response => response.StatusCode == HttpStatusCode.NotFound)
                .Or<WebException>(e => e.Status == WebExceptionStatus.NameResolutionFailure)
                .Or<OperationCanceledException>()
                .WaitAndRetryAsync(RetryCount, _ => RetrySleepDuration);
        }

        public async Task<Result<string>> GetAsync(string url, CancellationToken cancellationToken)
        {
            _logger?.Info("Getting config from CDN...");

            HttpResponseMessage response;
            try
            {
                response = await _retryPolicy.ExecuteAsync((ct) => CallEndpoint(url, ct), cancellationToken);
            }
            catch (Exception e) when (e is HttpRequestException or WebException
                                      || (e is OperationCanceledException && !cancellationToken.IsCancellationRequested))
            {
                return Result.Fail<string>($"Request failed: {e.Message}");
            }

            // A 404 returned on all five attempts arrives here as a response rather than an
            // exception, and it yields "Bad response".
            if (response.IsSuccessStatusCode)
            {
                _logger?.Info("Config retrieved");
                return Result.Ok(await response.Content.ReadAsStringAsync());
            }

            return Result.Fail<string>($"Bad response. Code: {response.StatusCode}");
        }

        private async Task<HttpResponseMessage> CallEndpoint(string url, CancellationToken ct)
        {
            var urlParts = _resiliencyUrlProvider.Get();
            using var timeOutCancellationTokenSource = new CancellationTokenSource(urlParts.RequestTimeout);
            using var linkedCancellationTokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(timeOutCancellationTokenSource.Token, ct);

            // The path and query of url are kept, and only the host, port and scheme are replaced.
            var uriBuilder = new UriBuilder(url)
            {
                Host = urlParts.BaseUrl,
                Port = urlParts.Port,
                Scheme = urlParts.Scheme
            };

            return await _client.Value.GetAsync(uriBuilder.Uri, linkedCancellationTokenSource.Token);
        }
    }
}
