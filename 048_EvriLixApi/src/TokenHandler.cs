using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Api.DefaultValues;
using EvriLix.Api.HttpHandlers;
using EvriLix.Api.Utility;
using EvriLix.Shared;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Api
{
    /// <summary>
    /// Holds the user's token pair and the one API client that every API class sends through: each
    /// request carries the authentication token, and a request refused with 401 renews the pair with
    /// the renewal token once and is sent again. A failed renewal raises TokenRenewFailed.
    /// </summary>
    [AppScope(Scope.Singleton, registerAsInterface: true, appUsing: AppUsing.SysTray)]
    public class TokenHandler : DelegatingHandler, ITokenHandler
    {
        private const string RENEW_TOKEN_KEY = "renew_token";

        private readonly HttpClient _client;
        private readonly SemaphoreSlim _renewLock = new SemaphoreSlim(1, 1);
        private string _authToken;
        private string _renewalToken;

        public event EventHandler TokenRenewFailed;
        public event EventHandler<AuthenticationTokenRenewedEventArgs> AuthenticationTokenRenewed;

        public TokenHandler() : this(new HttpClientHandler(), new Uri(ApiHostHelper.GetApiUrl()))
        {
        }

        public TokenHandler(HttpMessageHandler innerHandler, Uri baseAddress) : base(innerHandler)
        {
            _client = new HttpClient(this, false) { BaseAddress = baseAddress };
        }

        public HttpClient GetClient() => _client;

        public void UpdateTokens(string authToken, string renewalToken)
        {
            _authToken = authToken;
            _renewalToken = renewalToken;
        }

        /// <summary>
        /// Without a token no user is signed in; with one, the server is asked for the current user
        /// (renewing the token on the way when it has expired).
        /// </summary>
        public async Task<bool> VerifyUserAuthenticated()
        {
            if (string.IsNullOrEmpty(_authToken))
            {
                return false;
            }

            try
            {
                using var response = await _client.GetAsync(ApiEndpoints.CurrentUser);
                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var sentToken = _authToken;
            SetAuthorization(request, sentToken);
            var response = await base.SendAsync(request, cancellationToken);
            if (response.StatusCode != HttpStatusCode.Unauthorized || string.IsNullOrEmpty(sentToken))
            {
                return response;
            }

            if (!await RenewToken(sentToken, cancellationToken))
            {
                return response;
            }

            response.Dispose();
            SetAuthorization(request, _authToken);
            return await base.SendAsync(request, cancellationToken);
        }

        private static void SetAuthorization(HttpRequestMessage request, string token)
        {
            request.Headers.Authorization = string.IsNullOrEmpty(token)
                ? null
                : new AuthenticationHeaderValue("Bearer", $"token:{token}");
        }

        /// <summary>
        /// One renewal at a time; a caller that waited while another renewed takes the new token.
        /// </summary>
        private async Task<bool> RenewToken(string expiredToken, CancellationToken cancellationToken)
        {
            await _renewLock.WaitAsync(cancellationToken);
            try
            {
                if (_authToken != expiredToken)
                {
                    return !string.IsNullOrEmpty(_authToken);
                }

                if (!string.IsNullOrEmpty(_renewalToken))
                {
                    using var renewRequest = new HttpRequestMessage(HttpMethod.Post, new Uri(_client.BaseAddress, ApiEndpoints.TokenRenew))
                    {
                        Content = new FormUrlEncodedContent(new Dictionary<string, string> { [RENEW_TOKEN_KEY] = _renewalToken })
                    };
                    using var response = await base.SendAsync(renewRequest, cancellationToken);
                    var renewed = response.IsSuccessStatusCode ? await response.Content.ReadAsJsonAsync<AccessToken>() : null;
                    if (!string.IsNullOrEmpty(renewed?.Token))
                    {
                        UpdateTokens(renewed.Token, renewed.RenewToken);
                        AuthenticationTokenRenewed?.Invoke(this, new AuthenticationTokenRenewedEventArgs(
                            new AuthenticationTokenPair(renewed.Token, renewed.RenewToken)));
                        return true;
                    }
                }

                TokenRenewFailed?.Invoke(this, EventArgs.Empty);
                return false;
            }
            finally
            {
                _renewLock.Release();
            }
        }
    }
}
