namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// An access point for the current account's access and refresh tokens
/// </summary>
public interface ITokenProvider
{
    /// <summary>
    /// Access token
    /// </summary>
    string? AccessToken { get; }
    /// <summary>
    /// Refresh token
    /// </summary>
    string? RefreshToken { get; }
    
    /// <summary>
    /// Checks whether current user has access and refresh tokens provided
    /// </summary>
    /// <returns>bool</returns>
    bool AreTokensSet();
}
