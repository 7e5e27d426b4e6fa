/*
 * Sends analytics events over HTTP through one HttpClient built from the handler given at
 * construction. The two async posts ignore the response and swallow every exception, including
 * cancellation after Constants.LongTimeoutTime, so their tasks complete normally. The synchronous
 * post blocks until a reply arrives and returns the status code, with 0 meaning no response
 * arrived.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Interface;
using EvriLix.Api.Utility;
using EvriLix.Core.Analytics;
using EvriLix.Data.Defaults;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Api
{
    [AppScope(Scope.SINGLETON, false, appUsing: AppUsing.FULL_LOCKER_NOT_USED)]
    public class AnalyticsClient : IAnalyticsClient
    {
        private readonly HttpClient _client;

        /// <summary>
        /// The parameterless constructor passes a fresh HttpClientHandler to the other constructor,
        /// so both paths build the client the same way.
        /// </summary>
        public AnalyticsClient() : this(new HttpClientHandler()) { 
              
        }

        public AnalyticsClient(HttpClientHandler httpClientHandler) {
            // One client is kept for the object's lifetime and shared by all three posts instead
            // of being created per call.
            _client = HttpClientFactory.Create(httpClientHandler);
        }

        public async Task PostEventToAnalyticsProxy(List<KeyValuePair<string, string>> eventData) {
            try {
                // When the time limit passes, the post is cancelled and the cancellation exception
                // lands in the catch below.
                using var cts = new CancellationTokenSource(Constants.LongTimeoutTime);
                await _client.PostAsync("https://analytics.example/appevent", new FormUrlEncodedContent(eventData), cts.Token);
            } catch (Exception) {
                // ignored
            }
        }
        public async Task PostEventToIterableProxy(StringContent eventData) {
            try {
                var request = new HttpRequestMessage(HttpMethod.Post, "https://api.iterable.com/api/events/track") {
                    Content = eventData
                };

                // The key goes on this request's headers rather than the client's default headers,
                // so it travels only with these posts.
                request.Headers.Add("Api-Key", "<ITERABLE_API_KEY>");
                using var cts = new CancellationTokenSource(Constants.LongTimeoutTime);
                await _client.SendAsync(request, cts.Token);
            } catch (Exception) {
                // ignored
            }
        }

        /// <summary>
        /// The Moose worker's send callback: posts one body as the worker built it and answers the
        /// HTTP status code, or 0 when no answer came.
        /// </summary>
        public int PostEventToMooseAnalytics(string contentType, string userAgent, string body) {
            try {
                var request = new HttpRequestMessage(HttpMethod.Post, AnalyticsConstants.MOOSE_PRODUCTION_ENDPOINT) {
                    Content = new StringContent(body ?? string.Empty, Encoding.UTF8)
                };
                // This replaces the text/plain type StringContent sets by default; a malformed
                // value throws here and the method returns 0.
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                // TryAddWithoutValidation sends the user agent exactly as given and does not throw
                // on a value that fails header parsing.
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                using var cts = new CancellationTokenSource(Constants.LongTimeoutTime);
                // Send blocks so the method can return a plain int; a timeout or network error
                // throws and yields 0.
                using var response = _client.Send(request, cts.Token);
                // Error statuses are returned too, for example 404.
                return (int)response.StatusCode;
            } catch (Exception) {
                return 0;
            }
        }
    }
}
