/*
 * Wraps ApiUserAuthenticator with token persistence in Windows storage and raises events that tell
 * the rest of the app about sign-in, sign-out, token updates and user verification. A sign-in
 * either completes a browser login through CheckToken or restores stored tokens through
 * Authenticate(CancellationToken). The second path skips the server user fetch when the
 * RetrieveUser callback already yields a verified user. Token renewals reported by the API layer
 * are saved back to storage through the subscription made in the constructor. The sign-in methods
 * share one error policy: cancellation propagates, API errors become failed results, and other
 * exceptions are wrapped in LockerCoreException.
 */
using EvriLix.Api;
using EvriLix.Api.HttpHandlers;
using EvriLix.Core.Authentication;
using EvriLix.Core.Exception;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.SystemBase.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace EvriLix.Infrastructure.Authentication
{
    [AppScope(Scope.SingletonEagerLazy, true)]
    public class PersistedAuthenticator : IPersistedAuthenticator
    {
        private readonly ApiUserAuthenticator _apiUserAuthenticator;

        public event EventHandler<UserEventArgs> Unauthenticated;
        public event EventHandler<UserEventArgs> Authenticated;
        public event EventHandler TokensUpdated;
        public event EventHandler UserVerified;

        public PersistedAuthenticator(ApiUserAuthenticator apiUserAuthenticator)
        {
            _apiUserAuthenticator = apiUserAuthenticator;
            // Every renewed token pair is written to storage and announced through TokensUpdated.
            _apiUserAuthenticator.AuthenticationTokenRenewed += (s, e) => UpdateTokens(e.TokenPair);
        }

        public async Task<Result> Authenticate(LoginType loginType)
        {
            try
            {
                var result = Result.Fail(string.Empty);
                using (CancellationTokenSource cts = new CancellationTokenSource())
                {
                    result =
                        await _apiUserAuthenticator.Authenticate(loginType,
                            cts.Token);
                }

                return result;
            }
            catch (OperationCanceledException e)
            {
                throw e;
            }
            catch (ApiException e)
            {
                return Result.Fail(e.Message);
            }
            catch (Exception e)
            {
                throw new LockerCoreException(Strings.FailedToAuthUser, e);
            }
        }

        public async Task<Result> CheckToken(string exchangeToken)
        {
            try
            {
                var result = Result.Fail<User>(string.Empty);
                using (CancellationTokenSource cts = new CancellationTokenSource())
                {
                    result = await _apiUserAuthenticator.CheckToken(exchangeToken, cts.Token);
                }

                if (result.Success)
                {
                    // Authenticated fires only after the exchange token has produced a user.
                    Authenticated?.Invoke(this, new UserEventArgs(result.Value));
                }

                return result;
            }
            catch (OperationCanceledException e)
            {
                throw e;
            }
            catch (ApiException e)
            {
                return Result.Fail(e.Message);
            }
            catch (Exception e)
            {
                throw new LockerCoreException(Strings.FailedToAuthUser, e);
            }
        }

        public async Task<Result<User>> Authenticate(CancellationToken cancellationToken)
        {
            try
            {
                var tokenPair = new WindowsStorableAuthTokens();
                // If no tokens are stored, or the stored tokens fail to load, the call fails with
                // an empty message and no event fires.
                if (!tokenPair.Exists() || !tokenPair.Load())
                {
                    return Result.Fail<User>(string.Empty);
                }

                var authResult = Result.Fail<User>(string.Empty);
                // Without a RetrieveUser callback authResult stays failed, so the code below
                // always fetches the user from the server.
                if (RetrieveUser != null)
                {
                    authResult = await RetrieveUser.Invoke();
                }

                // For example, a callback user with a non-empty Uuid and IsVerified true is kept
                // as the result, and the tokens are only installed on the client. An empty Uuid or
                // an unverified user falls through to a server fetch, whose result replaces
                // authResult.
                if (authResult.Success && !authResult.Value.Uuid.Equals(Guid.Empty) && authResult.Value.IsVerified)
                {
                    await _apiUserAuthenticator.Authenticate(tokenPair, cancellationToken, true);
                }
                else
                {
                    authResult = await _apiUserAuthenticator.Authenticate(tokenPair, cancellationToken);
                }

                if (authResult.Success)
                {
                    Authenticated?.Invoke(this, new UserEventArgs(authResult.Value));
                }

                return authResult;
            }
            catch (OperationCanceledException e)
            {
                throw e;
            }
            catch (ApiException e)
            {
                return Result.Fail<User>(e.Message);
            }
            catch (Exception e)
            {
                throw new LockerCoreException(Strings.FailedToAuthUser, e);
            }
        }

        /// <summary>
        /// Optional callback that supplies a user without contacting the server. Only
        /// Authenticate(CancellationToken) consults it.
        /// </summary>
        public Func<Task<Result<User>>> RetrieveUser { get; set; }

        public async Task Unauthenticate(bool deleteToken = true)
        {
            if (deleteToken)
            {
                // ApiUserAuthenticator logs and swallows errors from the server-side deletion, so
                // they never stop the local sign-out.
                await DeleteToken();
            }

            _apiUserAuthenticator.Unauthenticate();

            // The main app is locked before the stored tokens are removed. If removal fails,
            // ClearTokens throws and Unauthenticated is not raised.
            SettingsManager.IsMainAppLocked = true;
            await ClearTokens();
            Unauthenticated?.Invoke(this, new UserEventArgs(new User { IsAuthenticated = false }));
        }

        public async Task DeleteToken()
        {
            await _apiUserAuthenticator.DeleteToken();
        }

        private async Task ClearTokens()
        {
            var tokenPair = new WindowsStorableAuthTokens();
            var deleted = await tokenPair.DeleteTokenWithRetry();
            if (!deleted)
            {
                // This exception propagates out of Unauthenticate after the client has already
                // been cleared and the app locked.
                throw new LockerCoreException(Strings.FailedToRemovePersistedCredentials);
            }
        }

        private void UpdateTokens(AuthenticationTokenPair tokenPair)
        {
            // Stores the renewed pair so that later stored-token loads read the latest tokens.
            var tokens = new WindowsStorableAuthTokens(tokenPair.Token, tokenPair.RenewalToken);
            tokens.Save();
            TokensUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void OnUserVerified()
        {
            UserVerified?.Invoke(this, EventArgs.Empty);
        }

        public async Task<Result> UpdateTokensFromStorage()
        {
            try
            {
                // Reloads the stored tokens into the API client without fetching a user or raising
                // Authenticated. Every exception, cancellation included, becomes a failed result
                // here.
                var tokens = new WindowsStorableAuthTokens();
                if (!tokens.Exists() || !tokens.Load())
                {
                    return Result.Fail(string.Empty);
                }

                using (CancellationTokenSource cts = new CancellationTokenSource(Constants.TimeoutTime))
                {
                    await _apiUserAuthenticator.Authenticate(tokens, cts.Token, true);
                }

                return Result.Ok();
            }
            catch (Exception e)
            {
                return Result.Fail(e.Message);
            }
        }

        public async Task<bool> VerifyUserAuthenticated()
        {
            var verificationResult = await _apiUserAuthenticator.VerifyUserAuthenticated();
            if (verificationResult)
            {
                return true;
            }
            // A failed server check triggers a full sign-out, including deletion of the token on
            // the server.
            await Unauthenticate();
            return false;
        }
    }
}
