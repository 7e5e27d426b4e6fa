/*
 * Restores the access and refresh tokens into memory from Windows credential storage, unless the
 * token manager already has them. Both credentials must exist and have non-blank passwords;
 * otherwise NotFound is returned and nothing is set.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.Handlers;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Shared.Contracts.WindowsCredentials;
using OneOf.Types;
using OneOf;

namespace EvriLix.Authentication.Services.Handlers;

internal class TokenRetriever: ITokenRetriever
{
    private readonly ITokenManager _accessTokenManager;
    private readonly ILogger<TokenRetriever> _logger;
    private readonly IWindowsCredentialsManager _credentialsManager;

    public TokenRetriever(ITokenManager accessTokenManager, ILogger<TokenRetriever> logger, IWindowsCredentialsManager credentialsManager)
    {
        _accessTokenManager = accessTokenManager;
        _credentialsManager = credentialsManager;
        _logger = logger;
    }

    public OneOf<Success, NotFound> RetrieveTokens()
    {
        // Tokens already in memory take priority, and stored credentials are not read again.
        if (_accessTokenManager.AreTokensSet())
        {
            _logger.LogInformation("Tokens already set. Skipping handler.");
            return new Success();
        }

        // Each token's value is kept as the password of the credential under these fixed names.
        var accessToken = _credentialsManager.ReadCredential("EvriLix/AccessToken");
        var refreshToken = _credentialsManager.ReadCredential("EvriLix/RefreshToken");
        // Both are required; finding only one counts as not found.
        if (accessToken is null || refreshToken is null)
        {
            _logger.LogWarning("Tokens are not in the windows credentials");
            return new NotFound();
        }
        
        var retrievedAccessToken = accessToken.Password;
        var retrievedRefreshToken = refreshToken.Password;
        // Whitespace-only passwords are treated the same as missing ones.
        if (string.IsNullOrWhiteSpace(retrievedAccessToken) || String.IsNullOrWhiteSpace(retrievedRefreshToken))
        {
            _logger.LogError("Credentials returned an empty passwords.");
            return new NotFound();
        }

        // Both tokens are set together, and only after every check passes.
        _accessTokenManager.SetTokensInMemory(retrievedAccessToken, retrievedRefreshToken);
        return new Success();
    }
}
