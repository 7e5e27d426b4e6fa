/*
 * Contract for keeping authorization and renewal tokens: check for, load, read and save them with
 * boolean results, and delete them asynchronously with retries.
 */
using EvriLix.Core.Authentication;
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts.Auth
{
    public interface IAuthenticationTokenStorage
    {
        bool TokensExist();
        AuthenticationTokens GetAuthenticationTokens();
        bool LoadTokens();
        bool SaveTokens(string authorizationToken, string renewalToken);
        bool SaveTokens(AuthenticationTokens authenticationTokens);
        Task<bool> DeleteTokensWithRetry();
    }
}
