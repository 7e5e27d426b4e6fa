/*
 * Base class for API clients that delegates token updates and authentication checks to an
 * ITokenHandler, whose HttpClient also serves a reachability probe. A successful probe is cached
 * for two minutes, while failures are always retried. Error responses are read as JSON into a
 * message and a numeric code.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Utility;
using EvriLix.Data.Models;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Api
{
    public abstract class ApiClientBase
    {
        private readonly ITokenHandler _tokenHandler;
        /// <summary>
        /// Minutes a successful connection check stays valid.
        /// </summary>
        private const int CONNECTION_CHECK_INTERVAL = 2;
        private DateTime _connectionCheckTime;
        /// <summary>
        /// Time and outcome of the last probe; only ConnectionCheck writes them.
        /// </summary>
        private bool _connectionCheckResult;

        public ApiClientBase(ITokenHandler tokenHandler, IMelranexLogger logger)
        {
            _tokenHandler = tokenHandler;
            Logger = logger;
        }

        protected IMelranexLogger Logger { get; }

        protected void UpdateTokens(string authToken, string renewalToken) 
            => _tokenHandler.UpdateTokens(authToken, renewalToken);

        public Task<bool> VerifyUserAuthenticated() => _tokenHandler.VerifyUserAuthenticated();

        public async Task<bool> ConnectionCheck(string uri, CancellationToken token, bool forceCheck = false) {
            // Only a cached success is reused. With a success at 10:00, a call at 10:01 returns
            // true without a request, but at 10:02 the difference is 2, not below 2, so it probes
            // again.
            if (forceCheck == false && (DateTime.Now - _connectionCheckTime).TotalMinutes < CONNECTION_CHECK_INTERVAL && _connectionCheckResult) {
                return true;
            }

            try {
                // Any response, whatever its status code, counts as connected; only a null result
                // or an exception counts as offline.
                var result = await _tokenHandler.GetClient().HeadAsync(uri, token);
                _connectionCheckResult = result != null;
                _connectionCheckTime = DateTime.Now;
                return _connectionCheckResult;
            } catch (Exception) {
                MelranexLoggerInitializer.GetInstance().Warning("Internet connection check failed");
                // The failure time is not recorded, but a false result is never reused anyway, so
                // the next call probes again.
                _connectionCheckResult = false;
            }
            
            return false;
        }

        protected async Task<string> ParseError(HttpResponseMessage response) {
            var error = await response.Content.ReadAsJsonAsync<BaseErrorModel>();
            // A missing body, error object or blank message falls back to the fixed text.
            return !string.IsNullOrWhiteSpace(error?.Errors?.Message) ? error?.Errors?.Message : "Error response contained no data.";
        }

        /// <summary>
        /// The server's error code, 0 when the body carries none.
        /// </summary>
        protected async Task<int> ParseErrorCode(HttpResponseMessage response) {
            var error = await response.Content.ReadAsJsonAsync<BaseErrorModel>();
            return error?.Errors?.Code ?? 0;
        }
    }
}
