using EvriLix.Authentication.Models.Oauth;

namespace EvriLix.Authentication.Contracts.OAuth;

/// <summary>
/// Defines the contract for OAuth authentication operations, including login and token retrieval.
/// </summary>
internal interface IOAuthApiService
{
    /// <summary>
    /// The login response starts the flow; tokens come afterwards from GetToken, so call this
    /// first.
    /// </summary>
    Task<LoginResponse> InitiateOAuthFlow(LoginRequest loginRequest, CancellationToken cancellationToken = default);
    Task<TokenResponse> GetToken(TokenRequest tokenRequest, CancellationToken cancellationToken = default);
}
