/*
 * Drives a browser-based login and turns its result into API tokens. Authenticate(loginType)
 * creates a random 64-byte verifier, registers a login attempt with the API client and opens the
 * returned redirect URL. The verifier and attempt id are kept in fields, so a later RetrieveToken
 * call with the exchange token can be paired with that same attempt. The other Authenticate
 * overload installs tokens the caller already holds and can load the user. Unauthenticate deletes
 * the server token and then blanks the client's tokens.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melranex.Authentication.Exceptions;
using Melranex.Authentication.Interfaces.Api;
using EvriLix.Api;
using EvriLix.Api.Contracts;
using EvriLix.Api.Contracts.OAuth;
using EvriLix.Api.HttpHandlers;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Infrastructure;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using EvriLix.Core.Authentication;
using EvriLix.Data.Enums;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using Sodium;
using Result = EvriLix.Api.Contracts.OAuth.TokenResponse;

namespace Authentication.Services
{
    [AppScope(Scope.Tray, usedInTests: false, appUsing: AppUsing.Desktop)]
    public class ApiUserAuthenticator : IApiUserAuthenticator
    {
        private readonly IApiClient _apiClient;
        private readonly IApiUserClient _userClient;
        private readonly ITokenHandler _tokenHandler;
        private readonly IMelranexLogger _logger;
        private readonly IProcessStartService _processStartService;
        /// <summary>
        /// Verifier of the most recent login attempt. Each Authenticate(loginType) call replaces
        /// it, so only the latest attempt can be completed.
        /// </summary>
        private byte[] _verifier;
        /// <summary>
        /// Attempt id returned by the API for that same login; it stays Guid.Empty until
        /// Authenticate(loginType) has run.
        /// </summary>
        private Guid _attemptId;

        public ApiUserAuthenticator(IApiClient apiClient,
            IApiUserClient userClient,
            ITokenHandler tokenHandler,
            IMelranexLogger logger,
            IProcessStartService processStartService)
        {
            _apiClient = apiClient;
            _userClient = userClient;
            _tokenHandler = tokenHandler;
            _logger = logger;
            _processStartService = processStartService;
        }

        /// <summary>
        /// Subscriptions are forwarded straight to the token handler's event, so renewals raised
        /// there reach these handlers without this class keeping a list.
        /// </summary>
        public event EventHandler<AuthenticationTokenRenewedEventArgs> AuthenticationTokenRenewed
        {
            add => _tokenHandler.AuthenticationTokenRenewed += value;
            remove => _tokenHandler.AuthenticationTokenRenewed -= value;
        }

        public async Task<EvriLix.Core.Functional.Result> Authenticate(LoginType loginType, System.Threading.CancellationToken cancellationToken)
        {
            // The bytes come from libsodium's random source, and RetrieveToken rejects any
            // verifier whose length is not 64.
            _verifier = SodiumCore.GetRandomBytes(64);

            LoginResponse loginResponse = await _apiClient.Authenticate(loginType, _verifier, cancellationToken);
            _attemptId = loginResponse.AttemptId;

            _processStartService.StartProcess(loginResponse.RedirectUrl);

            return EvriLix.Core.Functional.Result.Ok();
        }

        public async Task<Result> RetrieveToken(string exchangeToken, System.Threading.CancellationToken cancellationToken)
        {
            // RetrieveToken needs an earlier Authenticate(loginType) on this same instance.
            // Without one, the attempt id is empty and the verifier is null, so the call throws
            // instead of sending an unmatched request.
            if (_attemptId.Equals(Guid.Empty) || _verifier == null || _verifier.Length != 64)
            {
                throw new AuthenticationException(Strings.LoginSessionNotValid);
            }

            var tokenRequest = new TokenRequest
            {
                Attempt = _attemptId,
                Verifier = _verifier.ToHexStringValue(),
                ExchangeToken = exchangeToken
            };

            // The API client installs the tokens itself and hands the response back inside its
            // Result.
            var tokenResult = await _apiClient.GetToken(tokenRequest, cancellationToken);
            // The pattern matches only a successful Result<TokenResponse>. A failed result, or a
            // result of another type, throws with its Error text.
            if (tokenResult is not EvriLix.Core.Functional.Result<Result> { Success: true } tokenResponse)
            {
                throw new AuthenticationException(tokenResult.Error);
            }

            return tokenResponse.Value;
        }

        public async Task<EvriLix.Core.Functional.Result<EvriLix.Core.UserSession.User>> Authenticate(AuthenticationTokens authenticationTokens, System.Threading.CancellationToken cancellationToken, bool ignoreUserRetrieve = false)
        {
            // Tokens go onto the API client first, so the GetUser request below is sent with them.
            _apiClient.Authenticate(authenticationTokens.AuthenticationToken, authenticationTokens.RenewalToken);

            // When the caller needs only an authenticated client, the user fetch is skipped and
            // the Ok result carries no user.
            if (ignoreUserRetrieve)
            {
                return EvriLix.Core.Functional.Result.Ok<EvriLix.Core.UserSession.User>();
            }

            var user = await _userClient.GetUser(cancellationToken);

            return EvriLix.Core.Functional.Result.Ok<EvriLix.Core.UserSession.User>(user);
        }

        public async Task Unauthenticate()
        {
            // The server-side delete runs before the local tokens are blanked, so it still goes
            // out with the current session.
            await DeleteToken();
            _apiClient.Authenticate(string.Empty, string.Empty);
        }

        public async Task DeleteToken()
        {
            // Failures are logged and swallowed, including the ShortTimeoutTime cancellation, so
            // Unauthenticate still clears the local tokens.
            try
            {
                using (var cancellationToken = new System.Threading.CancellationTokenSource(Constants.ShortTimeoutTime))
                {
                    await _apiClient.DeleteUserToken(cancellationToken.Token);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to delete token:", e);
            }
        }
    }
}
