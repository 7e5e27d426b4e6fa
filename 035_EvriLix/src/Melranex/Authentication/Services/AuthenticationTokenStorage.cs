/*
 * Keeps an access token and a renewal token as two named entries in the credential service, and
 * caches in memory the last pair it read or wrote. Only LoadTokens and SaveTokens fill that cache,
 * so GetAuthenticationTokens returns null until one of them succeeds. Every check, read, write and
 * delete treats the two entries as a pair and handles the access-token entry first.
 */
using Melranex.Authentication.Interfaces;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Core.Authentication;
using EvriLix.SystemBase.Utils;
using System.Threading.Tasks;

namespace Melranex.Authentication.Services
{
    [AppScope(Scope.Singleton, runInElevatedIfUserIsNot: true, appUsing: AppUsing.All)]
    public class AuthenticationTokenStorage : EvriLix.Data.Contracts.Auth.IAuthenticationTokenStorage, Melranex.Authentication.Interfaces.IAuthenticationTokenStorage
    {
        /// <summary>
        /// These are the two entry names, and both entries must exist for the pair to count as
        /// stored.
        /// </summary>
        private const string AUTH_TOKEN_IDENTIFIER = "EvriLix/Token";
        private const string RENEWAL_TOKEN_IDENTIFIER = "EvriLix/RenewToken";

        private readonly IWindowsCredentialService _windowsCredentialService;
        /// <summary>
        /// This cached pair is left as it is by DeleteTokensWithRetry.
        /// </summary>
        private AuthenticationTokens? _authenticationTokens;

        public AuthenticationTokenStorage(IWindowsCredentialService windowsCredentialService)
        {
            _windowsCredentialService = windowsCredentialService;
        }

        public bool TokensExist() =>
            _windowsCredentialService.CredentialExists(AUTH_TOKEN_IDENTIFIER) &&
            _windowsCredentialService.CredentialExists(RENEWAL_TOKEN_IDENTIFIER);

        public AuthenticationTokens? GetAuthenticationTokens() =>
            _authenticationTokens;

        /// <summary>
        /// Returns false when either entry is missing or either read fails, and the cache then
        /// keeps its earlier value. The cache is replaced only when both reads succeed.
        /// </summary>
        public bool LoadTokens()
        {
            if (TokensExist() == false)
            {
                return false;
            }

            if (_windowsCredentialService.TryGetCredential(AUTH_TOKEN_IDENTIFIER, out var authToken) 
                && _windowsCredentialService.TryGetCredential(RENEWAL_TOKEN_IDENTIFIER, out var renewToken))
            {
                _authenticationTokens = new AuthenticationTokens(authToken, renewToken);
                return true;
            }

            return false;
        }

        public bool SaveTokens(string? authorizationToken, string? renewalToken) =>
            SaveTokens(new AuthenticationTokens(authorizationToken, renewalToken));

        public bool SaveTokens(AuthenticationTokens authenticationTokens)
        {
            // A null or empty value in either field is rejected before anything is written.
            if (string.IsNullOrEmpty(authenticationTokens.AuthenticationToken) 
                || string.IsNullOrEmpty(authenticationTokens.RenewalToken))
            {
                return false;
            }

            // The writes run in order and stop at the first failure. If the access token is
            // written but the renewal token is not, false is returned and the cache is not
            // updated.
            if (_windowsCredentialService.SaveCredential(AUTH_TOKEN_IDENTIFIER, authenticationTokens.AuthenticationToken)
                && _windowsCredentialService.SaveCredential(RENEWAL_TOKEN_IDENTIFIER, authenticationTokens.RenewalToken))
            {
                _authenticationTokens = authenticationTokens;
                return true;
            }

            return false;
        }

        
        public async Task<bool> DeleteTokensWithRetry()
        {
            // Returns true without deleting anything when at least one of the two entries is
            // absent.
            if (!TokensExist() )
            {
                return true;
            }

            var deleted = await _windowsCredentialService.DeleteCredentialWithRetry(AUTH_TOKEN_IDENTIFIER);
            
            // The renewal entry is deleted only after the access-token entry is gone, so a false
            // result may leave the renewal entry stored.
            if(deleted)
                deleted = await _windowsCredentialService.DeleteCredentialWithRetry(RENEWAL_TOKEN_IDENTIFIER);

            return deleted;
        }
    }
}
