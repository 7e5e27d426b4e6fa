/*
 * Declares the two OAuth requests: starting a flow from a login request and exchanging a token
 * request for a token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Authentication;

internal interface IOAuthApiService
{
    public Task<LoginResponse> InitiateOAuthFlow(LoginRequest loginRequest, CancellationToken cancellationToken = default);

    public Task<TokenResponse> GetToken(TokenRequest tokenRequest, CancellationToken cancellationToken = default);
}
