using Melranex.SecureData;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaSessionManager
{
    /// <summary>
    /// Starts the new session with ralveRia and retrieves the local User tree.
    /// </summary>
    /// <param name="deviceSecret">Device secret that will be used for unlocking the session.</param>
    /// <param name="settings">Other settings for unlocking the user tree.</param>
    /// <returns>Unlock result.</returns>
    Task<UnlockResult> UnlockWithDeviceSecret(
        SecureValue deviceSecret,
        UnlockSettings settings,
        CancellationToken cancellationToken = default
    );
    
    /// <summary>
    /// Registers a device, returning its device secret.
    /// </summary>
    /// <param name="privateKey">private key.</param>
    /// <param name="settings">Device registration settings.</param>
    /// <returns>Device secret bytes wrapped in SecureValue.</returns>
    Task<SecureValue> RegisterDevice(
        SecureValue privateKey,
        DeviceRegistrationSettings settings,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Derives deviceId from deviceSecret.
    /// </summary>
    /// <param name="deviceSecret">Device secret.</param>
    /// <returns>Device id derived from the secret.</returns>
    Guid DeriveDeviceId(SecureValue deviceSecret, CancellationToken ct);

    /// <summary>
    /// Closes the currently active session.
    /// </summary>
    Task Close();

    /// <summary>
    /// Subscribes provided event receiver with the session view so we receive callbacks for events that occur.
    /// </summary>
    Task SubscribeToEventReceiver();

    /// <summary>
    /// Undoes SubscribeToEventReceiver.
    /// </summary>
    Task UnsubscribeFromEventReceiver();

    /// <summary>
    /// StartObservingRemote is synchronous, while StopObservingRemote returns a task that should be
    /// awaited.
    /// </summary>
    void StartObservingRemote();

    Task StopObservingRemote();
    
    Task<UserQuota> GetQuota(CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Passes the current online flag to ralveRia.
    /// </summary>
    Task NotifyNetworkChanged(bool isOnline);

    /// <summary>
    /// Needs both the link secret and the secure code to unlock the link share.
    /// </summary>
    Task<LinkshareUnlockResult> UnlockLinkshare(
        Guid linkshareId,
        SecureValue linkSecret,
        SecureValue secureCode,
        CancellationToken cancellationToken = default
    );
}
