/*
 * Signs the user in through ApiUserAuthenticator and keeps the token pair in the credential store
 * in step with it. Stored tokens are loaded to sign in again or to refresh the API client. A
 * deep-link exchange token is traded for a pair that is saved first, and every renewed pair the
 * authenticator reports is saved as it arrives. Subscribers learn about sign-in, sign-out, token
 * updates and user verification through the four events.
 */
using System;
using System.Threading.Tasks;
using global::Authentication.Services;
using EvriLix.Api;
using EvriLix.Api.HttpHandlers;
using EvriLix.Core.Authentication;
using EvriLix.Core.Exception;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using CancellationTokenSource = System.Threading.CancellationTokenSource;

namespace Melranex.Authentication.Services
{
    [AppScope(Scope.Singleton, runInElevatedIfUserIsNot: true, appUsing: AppUsing.Tray)]
    public class PersistedAuthenticator : IPersistedAuthenticator
    {
        private readonly ApiUserAuthenticator _apiUserAuthenticator;
        private readonly IAuthenticationTokenStorage _authenticationTokenStorage;
        private readonly IMelranexLogger _logger;

        public event EventHandler<UserEventArgs> Unauthenticated;
        public event EventHandler<UserEventArgs> Authenticated;
        public event EventHandler TokensUpdated;
        public event EventHandler UserVerified;

        public PersistedAuthenticator(ApiUserAuthenticator apiUserAuthenticator,
            CurrentUser currentUser,
            IAuthenticationTokenStorage authenticationTokenStorage,
            IMelranexLogger logger)
        {
            _apiUserAuthenticator = apiUserAuthenticator;
            // The subscription lasts as long as this object: each renewed pair is written to
            // storage, and then TokensUpdated is raised.
            _apiUserAuthenticator.AuthenticationTokenRenewed += (_, e) => UpdateTokens(e.TokenPair);
            _authenticationTokenStorage = authenticationTokenStorage;
            _logger = logger;
        }

        public async Task<Result> Authenticate(LoginType loginType)
        {
            // Each failure type maps to its own localized message: cancellation to the try-again
            // text, API errors to the connection text, and anything else to the generic failure
            // text.
            try
            {
                var result = Result.Fail("");
                // This source gets no timeout and is not cancelled here, so the call has no time
                // limit.
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    result = await _apiUserAuthenticator.Authenticate(loginType, cancellationTokenSource.Token);
                }
                return result;
            }
            catch (OperationCanceledException e)

            {
                _logger.Error($"Failed to authenticate. LoginType: ${loginType}", e);
                return Result.Fail(Strings.TryAgainOrContactSupport);
            }
            catch (ApiException e)
            {
                _logger.Error($"Failed to authenticate. LoginType: ${loginType}", e);
                return Result.Fail(Strings.PleaseCheckYourInternetConnectionAndTryAgain);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to authenticate. LoginType: ${loginType}", e);
                return Result.Fail(Strings.FailedToAuthUser);
            }
        }

        public async Task Unauthenticate()
        {
            // Order matters: the server sign-out runs first, then the tokens are deleted. If the
            // delete fails, ClearTokens throws and Unauthenticated is never raised.
            await _apiUserAuthenticator.Unauthenticate();
            await ClearTokens();
            UserUnauthenticated();
        }

        /// <summary>
        /// Signs in with the tokens kept in the credential store; none stored gives a failure
        /// with an empty message.
        /// </summary>
        public async Task<Result<User>> Authenticate(System.Threading.CancellationToken cancellationToken)
        {
            if (!_authenticationTokenStorage.LoadTokens())
            {
                return Result.Fail<User>(string.Empty);
            }

            // LoadTokens succeeded, so the cached pair is not null. Authenticated is raised only
            // on success, and a failure is returned unchanged.
            var result = await _apiUserAuthenticator.Authenticate(_authenticationTokenStorage.GetAuthenticationTokens(), cancellationToken);
            if (result.Success)
            {
                Authenticated?.Invoke(this, new UserEventArgs(result.Value));
            }

            return result;
        }

        /// <summary>
        /// Trades the deep link's exchange token for a token pair, stores it and signs in with it.
        /// </summary>
        public async Task<Result<User>> CheckToken(string exchangeToken)
        {
            try
            {
                // Neither the exchange nor the sign-in that follows has a timeout or cancellation.
                var tokens = await _apiUserAuthenticator.RetrieveToken(exchangeToken, System.Threading.CancellationToken.None);
                // The save result is not checked. Authenticate reads the pair back from storage,
                // so it uses whatever the store holds after this call.
                _authenticationTokenStorage.SaveTokens(tokens.Token, tokens.RenewToken);
                return await Authenticate(System.Threading.CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to check the exchange token.", e);
                // Any exception becomes a failed Result that carries its message.
                return Result.Fail<User>(e.Message);
            }
        }

        public void UserUnauthenticated()
        {
            // Subscribers receive a new user object marked as unauthenticated, not the previous
            // user.
            Unauthenticated?.Invoke(this, new UserEventArgs(new User { IsAuthenticated = false }));
        }

        public void OnUserVerified()
        {
            UserVerified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hands the stored tokens to the API client without fetching the user.
        /// </summary>
        public async Task<Result> UpdateTokensFromStorage()
        {
            try
            {
                if (!_authenticationTokenStorage.LoadTokens())
                {
                    return Result.Fail(string.Empty);
                }

                using (var cancellationTokenSource = new CancellationTokenSource(Constants.TimeoutTime))
                {
                    // The authenticator's result is discarded, so Ok means only that tokens were
                    // stored and no exception or timeout occurred.
                    await _apiUserAuthenticator.Authenticate(_authenticationTokenStorage.GetAuthenticationTokens(), cancellationTokenSource.Token, true);
                }

                return Result.Ok();
            }
            catch (Exception e)
            {
                return Result.Fail(e.Message);
            }
        }

        private async Task ClearTokens()
        {
            _logger.Info("Attempting to clear authentication tokens from windows credentials.");

            // A failed delete throws here, which stops Unauthenticate before it raises its event.
            if (!await _authenticationTokenStorage.DeleteTokensWithRetry())
            {
                throw new LockerCoreException(Strings.FailedToRemovePersistedCredentials);
            }
        }

        private void UpdateTokens(AuthenticationTokenPair tokenPair)
        {
            // The save result is ignored, so TokensUpdated is raised even when the save returned
            // false.
            _authenticationTokenStorage.SaveTokens(tokenPair.Token, tokenPair.RenewalToken);
            TokensUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
