/*
 * Drives the login handshake with the API client, either as a browser sign-in later completed by
 * an exchange token or as a direct sign-in with stored tokens. Authenticate(LoginType) must run
 * before CheckToken, because it creates the random verifier and records the attempt id that
 * CheckToken sends back with the exchange token. Both values live in instance fields, so starting
 * a new login attempt replaces the previous one. Sign-out clears the client's tokens and cache,
 * and token renewals from the token handler are exposed through a forwarded event.
 */
using EvriLix.Api;
using EvriLix.Api.HttpHandlers;
using EvriLix.Api.Contracts.OAuth;
using EvriLix.Core.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.Extensions;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace EvriLix.Infrastructure.Authentication
{
    [AppScope(Scope.SingletonEagerLazy, false)]
    public class ApiUserAuthenticator
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        private readonly ApiClient _apiClient;
        private readonly ApiUserClient _userClient;
        private readonly TokenHandler _tokenHandler;
        private byte[] _verifier;
        private Guid _attemptId;

        public ApiUserAuthenticator(ApiClient apiClient, ApiUserClient userClient, TokenHandler tokenHandler)
        {
            _apiClient = apiClient;
            _userClient = userClient;
            _tokenHandler = tokenHandler;
        }

        /// <summary>
        /// Subscriptions go straight to the token handler. Handlers run whenever that handler
        /// renews tokens, and this class never raises the event itself.
        /// </summary>
        public event EventHandler<AuthenticationTokenRenewedEventArgs> AuthenticationTokenRenewed
        {
            add { _tokenHandler.AuthenticationTokenRenewed += value; }
            remove { _tokenHandler.AuthenticationTokenRenewed -= value; }
        }

        public async Task<Result> Authenticate(LoginType loginType, CancellationToken cancellationToken)
        {
            // The verifier stays local until CheckToken sends it as a hex string alongside the
            // exchange token for this attempt.
            _verifier = Sodium.SodiumCore.GetRandomBytes(Constants.LoginVerifierLength);
            var loginResponse = await _apiClient.Authenticate(loginType, _verifier, cancellationToken);
            _attemptId = loginResponse.AttemptId;
            // Launches the returned redirect URL through Process.Start. An Ok result means only
            // that the launch was requested, not that the user has signed in.
            Process.Start(loginResponse.RedirectUrl);

            return Result.Ok();
        }

        public async Task<Result<User>> CheckToken(string exchangeToken, CancellationToken cancellationToken)
        {
            // Fails when no login attempt has started, or when the verifier is missing or has the
            // wrong length.
            if (_attemptId.Equals(Guid.Empty) || _verifier == null || _verifier.Length != Constants.LoginVerifierLength)
            {
                return Result.Fail<User>(Strings.LoginSessionNotValid);
            }

            var request = new TokenRequest
                { Attempt = _attemptId, Verifier = _verifier.ToHexStringValue(), ExchangeToken = exchangeToken };
            var result = await _apiClient.GetToken(request, cancellationToken);
            if (result.Success)
            {
                return Result.Ok(await _userClient.GetUser(cancellationToken));
            }

            return Result.Fail<User>(result.Error);
        }

        public async Task<Result<User>> Authenticate(IAuthenticationTokens authenticationTokens,
            CancellationToken cancellationToken, bool ignoreUserRetrieve = false)
        {
            // Installs the tokens on the client synchronously. With ignoreUserRetrieve set, the
            // returned result carries no user fetched from the server.
            _apiClient.Authenticate(authenticationTokens.AuthenticationToken, authenticationTokens.RenewalToken);
            if (ignoreUserRetrieve)
            {
                return Result.Ok<User>();
            }

            return Result.Ok(await _userClient.GetUser(cancellationToken));
        }

        public void Unauthenticate()
        {
            // Passing empty strings clears the client's tokens, and then its cache is dropped.
            _apiClient.Authenticate(string.Empty, string.Empty);
            _apiClient.ClearCache();
        }

        public async Task DeleteToken()
        {
            try
            {
                // The short timeout bounds the call. Any failure, the timeout included, is logged
                // and swallowed so that sign-out can continue.
                using (var cts = new CancellationTokenSource(Constants.ShortTimeoutTime))
                {
                    await _apiClient.DeleteUserToken(cts.Token);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to delete token:", e, MelranexLoggerScope.Data);
            }
        }

        public Task<bool> VerifyUserAuthenticated()
        {
            return _apiClient.VerifyUserAuthenticated();
        }
    }
}
