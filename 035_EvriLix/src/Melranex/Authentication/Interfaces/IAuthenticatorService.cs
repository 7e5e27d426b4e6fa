/*
 * Contract for starting authentication: auto-login with fallback to the login screen, or
 * registration and login from a deep-link exchange token.
 */
using System.Threading.Tasks;

using EvriLix.Core.Functional;

namespace Melranex.Authentication.Interfaces {
    public interface IAuthenticatorService {
        Task AttemptAutoLoginWithFallbackToLoginScreen();
        Task<Result> RegisterPostDeepLink(string exchangeToken);
        Task<Result> LoginPostDeepLink(string exchangeToken);
    }
}
