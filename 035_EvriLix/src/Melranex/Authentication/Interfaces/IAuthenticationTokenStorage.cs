/*
 * Declares a contract for checking, loading, reading, saving and asynchronously deleting
 * authentication tokens, with each operation reporting a boolean result.
 */
using System.Threading.Tasks;

using EvriLix.Core.Authentication;

namespace Melranex.Authentication.Interfaces {
  public interface IAuthenticationTokenStorage {
    bool TokensExist();

    AuthenticationTokens GetAuthenticationTokens();

    bool LoadTokens();

    /// <summary>
    /// Overload taking the two token strings separately rather than an AuthenticationTokens value.
    /// </summary>
    bool SaveTokens(string authorizationToken, string renewalToken);

    bool SaveTokens(AuthenticationTokens authenticationTokens);

    Task<bool> DeleteTokensWithRetry();
  }
}
