/*
 * Keeps the current access and refresh tokens in memory, mirrors them to Windows credential
 * storage, and publishes the active access token to subscribers. An access token is either
 * device-bound or bootstrap, and every write path sets one kind and clears the other, so at most
 * one is held. RetrieveTokens reads from the credential store only when memory is empty, and picks
 * the kind by whether a parseable device ID credential exists. The save methods and DeleteTokens
 * update both the store and memory, and each state change ends by emitting the resulting access
 * token.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.WindowsCredentials;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using R3;

namespace EvriLix.Authentication.Services.Token;

internal class TokenManager : ITokenManager, ITokenProvider, ICurrentTokenObservable {
    private readonly IWindowsCredentialsManager _windowsCredentialsManager;
    private readonly ILogger<TokenManager> _logger;

    private DeviceBoundToken? _deviceBoundAccess;
    private BootstrapToken? _bootstrapAccess;

    /// <summary>
    /// Starts at null, so a subscriber that attaches before any tokens are loaded receives null
    /// first.
    /// </summary>
    private readonly BehaviorSubject<string?> _currentAccessToken = new(null);

    public TokenManager(
        IWindowsCredentialsManager windowsCredentialsManager,
        ILogger<TokenManager> logger) {
        _windowsCredentialsManager = windowsCredentialsManager;
        _logger = logger;
    }

    /// <summary>
    /// Repeated emissions of the same value are filtered out per subscriber, such as saving a
    /// renewed pair whose access token did not change.
    /// </summary>
    public Observable<string?> CurrentAccessToken => _currentAccessToken.DistinctUntilChanged();

    /// <summary>
    /// A device-bound token wins when present; because the write paths keep only one kind, the
    /// fallback applies only in bootstrap mode or yields null.
    /// </summary>
    public string? AccessToken => (string?)_deviceBoundAccess?.Value ?? _bootstrapAccess?.Value;

    public string? RefreshToken { get; private set; }
    public DeviceIdentifier? CurrentDeviceId => _deviceBoundAccess?.DeviceId;

    public bool AreTokensSet() {
        return AccessToken is not null && RefreshToken is not null;
    }

    /// <summary>
    /// Returns Success without touching storage when both tokens are already in memory. Returns
    /// NotFound when either credential is missing or blank. None of these early returns emits a new
    /// value.
    /// </summary>
    public OneOf<Success, NotFound> RetrieveTokens() {
        if (AreTokensSet()) {
            _logger.LogInformation("Tokens already set. Skipping handler.");
            return new Success();
        }

        var fullAccessToken = _windowsCredentialsManager.ReadCredential("EvriLix/AccessToken");
        var fullRefreshToken = _windowsCredentialsManager.ReadCredential("EvriLix/RefreshToken");

        if (fullAccessToken == null || fullRefreshToken == null) {
            _logger.LogWarning("Tokens are not in the windows credentials");
            return new NotFound();
        }

        var accessToken = fullAccessToken.Password;
        var refreshToken = fullRefreshToken.Password;

        if (string.IsNullOrWhiteSpace(accessToken) || string.IsNullOrWhiteSpace(refreshToken)) {
            _logger.LogError("Credentials returned an empty passwords.");
            return new NotFound();
        }

        var deviceIdCredential = _windowsCredentialsManager.ReadCredential("EvriLix/DeviceId");

        // A DeviceId credential whose text is not a valid Guid counts as absent, so the token
        // loads as bootstrap instead of failing.
        if (deviceIdCredential is { } d && Guid.TryParse(d.Password, out var deviceGuid)) {
            _deviceBoundAccess = DeviceBoundToken.Create(accessToken, new DeviceIdentifier(deviceGuid));
            _bootstrapAccess = null;
        }
        else {
            _bootstrapAccess = BootstrapToken.Create(accessToken);
            _deviceBoundAccess = null;
        }

        RefreshToken = refreshToken;
        EmitCurrentToken();

        return new Success();
    }

    public void SaveBootstrapToken(BootstrapToken accessToken, string refreshToken) {
        // Removing the stored device ID stops a later RetrieveTokens from reloading this bootstrap
        // token as device-bound with a stale device.
        _windowsCredentialsManager.DeleteCredential("EvriLix/DeviceId");
        _windowsCredentialsManager.WriteCredential("EvriLix/AccessToken", string.Empty, accessToken.Value,
            CredentialPersistence.LocalMachine);
        _windowsCredentialsManager.WriteCredential("EvriLix/RefreshToken", string.Empty, refreshToken,
            CredentialPersistence.LocalMachine);

        _bootstrapAccess = accessToken;
        _deviceBoundAccess = null;
        RefreshToken = refreshToken;
        EmitCurrentToken();
    }

    public void SaveDeviceBoundToken(DeviceBoundToken accessToken, string refreshToken) {
        _windowsCredentialsManager.WriteCredential("EvriLix/AccessToken", string.Empty, accessToken.Value,
            CredentialPersistence.LocalMachine);
        _windowsCredentialsManager.WriteCredential("EvriLix/RefreshToken", string.Empty, refreshToken,
            CredentialPersistence.LocalMachine);
        _windowsCredentialsManager.WriteCredential("EvriLix/DeviceId", string.Empty,
            accessToken.DeviceId.Value.ToString(), CredentialPersistence.LocalMachine);

        _deviceBoundAccess = accessToken;
        _bootstrapAccess = null;
        RefreshToken = refreshToken;
        EmitCurrentToken();
    }

    public void DeleteTokens() {
        _windowsCredentialsManager.DeleteCredential("EvriLix/DeviceId");
        _windowsCredentialsManager.DeleteCredential("EvriLix/AccessToken");
        _windowsCredentialsManager.DeleteCredential("EvriLix/RefreshToken");

        _deviceBoundAccess = null;
        _bootstrapAccess = null;
        RefreshToken = null;
        EmitCurrentToken();
    }

    private void EmitCurrentToken() {
        _currentAccessToken.OnNext(AccessToken);
    }
}
