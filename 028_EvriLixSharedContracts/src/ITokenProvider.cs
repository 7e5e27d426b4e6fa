/*
 * Exposes access and refresh token strings and whether tokens are set.
 */
namespace EvriLix.Shared.Contracts;

public interface ITokenProvider
{
    public string AccessToken { get; }
    public string RefreshToken { get; }
    public bool AreTokensSet();
}
