/*
 * Keeps the current access and refresh tokens in memory, mirrors them in Windows credentials and
 * publishes the access token to observers. At most one access token form is held at a time:
 * device-bound when a device id is available, bootstrap otherwise, and every load or save clears
 * the other form. Each method that changes the tokens ends with EmitCurrentToken. RetrieveTokens
 * reads the credentials only while tokens are not already set.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using R3;

namespace EvriLix.Authentication;

internal class TokenManager(
    IWindowsCredentialsManager windowsCredentialsManager,
    ILogger<TokenManager> logger)
    : ITokenManager, ITokenProvider, ICurrentTokenObservable
{
    /// <summary>
    /// After any load, save or delete, at most one of these two fields is non-null.
    /// </summary>
    private DeviceBoundToken? _deviceBoundAccess;
    private BootstrapToken? _bootstrapAccess;
    /// <summary>
    /// Starts as null, meaning no token; a BehaviorSubject replays its latest value to each new
    /// subscriber.
    /// </summary>
    private readonly BehaviorSubject<string?> _currentAccessToken = new(null);

    /// <summary>
    /// Filters repeats: saving a new refresh token with an unchanged access token produces no
    /// second notification.
    /// </summary>
    public Observable<string?> CurrentAccessToken => _currentAccessToken.DistinctUntilChanged();

    /// <summary>
    /// Gets the access token for the current user. Returns null if no token is present.
    /// </summary>
    public string? AccessToken => _deviceBoundAccess?.Value ?? _bootstrapAccess?.Value;
    public string? RefreshToken { get; private set; }
    public DeviceIdentifier? CurrentDeviceId => _deviceBoundAccess?.DeviceId;

    /// <summary>
    /// Both values are required; RetrieveTokens uses this check to avoid re-reading the
    /// credentials.
    /// </summary>
    public bool AreTokensSet() =>
        AccessToken != null && RefreshToken != null;

    public OneOf<Success, NotFound> RetrieveTokens()
    {
        if (AreTokensSet())
        {
            logger.LogInformation("Tokens already set. Skipping handler.");
            return new Success();
        }

        var accessToken = windowsCredentialsManager.ReadCredential("EvriLix/AccessToken");
        var refreshToken = windowsCredentialsManager.ReadCredential("EvriLix/RefreshToken");

        if (accessToken == null || refreshToken == null)
        {
            logger.LogWarning("Tokens are not in the windows credentials");
            return new NotFound();
        }

        var accessTokenValue = accessToken.Password;
        var refreshTokenValue = refreshToken.Password;

        // Whitespace-only values count as missing, and this return happens before any field is
        // assigned, so no partial state is kept.
        if (string.IsNullOrWhiteSpace(accessTokenValue) || string.IsNullOrWhiteSpace(refreshTokenValue))
        {
            logger.LogError("Credentials returned an empty passwords.");
            return new NotFound();
        }

        var deviceId = windowsCredentialsManager.ReadCredential("EvriLix/DeviceId");
        // A stored device id that does not parse as a Guid falls back to a bootstrap token instead
        // of failing; for example "abc" gives a BootstrapToken.
        if (deviceId != null && Guid.TryParse(deviceId.Password, out var id))
        {
            _deviceBoundAccess = DeviceBoundToken.Create(accessTokenValue, new DeviceIdentifier(id));
            _bootstrapAccess = null;
        }
        else
        {
            _bootstrapAccess = BootstrapToken.Create(accessTokenValue);
            _deviceBoundAccess = null;
        }

        RefreshToken = refreshTokenValue;


        EmitCurrentToken();

        return new Success();
    }

    public void SaveBootstrapToken(BootstrapToken accessToken, string refreshToken)
    {
        // Removes any stored device id so that a later RetrieveTokens cannot pair this bootstrap
        // token with an old device.
        windowsCredentialsManager.DeleteCredential("EvriLix/DeviceId");
        windowsCredentialsManager.WriteCredential("EvriLix/AccessToken", string.Empty, accessToken.Value, CredentialPersistence.LocalMachine);
        windowsCredentialsManager.WriteCredential("EvriLix/RefreshToken", string.Empty, refreshToken, CredentialPersistence.LocalMachine);
        _bootstrapAccess = accessToken;
        _deviceBoundAccess = null;
        RefreshToken = refreshToken;

        EmitCurrentToken();
    }

    public void SaveDeviceBoundToken(DeviceBoundToken accessToken, string refreshToken)
    {
        windowsCredentialsManager.WriteCredential("EvriLix/AccessToken", string.Empty, accessToken.Value, CredentialPersistence.LocalMachine);
        windowsCredentialsManager.WriteCredential("EvriLix/RefreshToken", string.Empty, refreshToken, CredentialPersistence.LocalMachine);
        // The device id is stored alongside the tokens so that RetrieveTokens can rebuild a
        // DeviceBoundToken after a restart.
        windowsCredentialsManager.WriteCredential("EvriLix/DeviceId", string.Empty, accessToken.DeviceId.Value.ToString(), CredentialPersistence.LocalMachine);
        _deviceBoundAccess = accessToken;
        _bootstrapAccess = null;
        RefreshToken = refreshToken;

        EmitCurrentToken();
    }

    public void DeleteTokens()
    {
        // Clears both the store and memory, then emits null so observers see that no token is
        // present.
        windowsCredentialsManager.DeleteCredential("EvriLix/DeviceId");
        windowsCredentialsManager.DeleteCredential("EvriLix/AccessToken");
        windowsCredentialsManager.DeleteCredential("EvriLix/RefreshToken");
        _deviceBoundAccess = null;
        _bootstrapAccess = null;
        RefreshToken = null;

        EmitCurrentToken();
    }

    private void EmitCurrentToken() =>
        _currentAccessToken.OnNext(AccessToken);
}
