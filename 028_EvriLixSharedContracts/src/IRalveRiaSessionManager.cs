using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Provides a set of operations related to a session with RalveRia.
/// </summary>
public interface IRalveRiaSessionManager
{
    /// <summary>
    /// Unlocks the session using a device secret and requests the journals.
    /// </summary>
    /// <param name="deviceSecret">The device secret value.</param>
    /// <param name="settings">The required settings to unlock the session.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    /// <returns>The unlocked key pair and received journals.</returns>
    /// <remarks>
    /// This operation may take a while, so it should be run in a background thread.
    /// When using the secure storage, make sure you also save the received device secret in the tenant first.
    /// </remarks>
    /// <exception cref="RalveRiaException">When the session cannot be unlocked for various reasons, for example when the device is invalidated.</exception>
    /// <exception cref="RemoteException">When there was a remote error, for example the user is not authorized.</exception>
    Task<UnlockResult> UnlockWithDeviceSecret(
        SecureValue deviceSecret,
        UnlockSettings settings,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Registers and unlocks a device, and creates a new secret.
    /// Also initializes journals for the first time.
    /// </summary>
    /// <param name="privateKey">The EC private key.</param>
    /// <param name="settings">The required settings to register a device secret and initialize journals.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    /// <returns>The newly registered device secret value.</returns>
    /// <remarks>
    /// This operation may take a while, so it should be run in a background thread.
    /// Always make sure you save the received device secret in the tenant when using the secure storage.
    /// </remarks>
    /// <exception cref="RalveRiaDeviceEncounteredAnIssueException">When the device registration encountered an issue.</exception>
    /// <exception cref="RalveRiaInitNotFinishedException">When the init journals operation was not complete (some data has not been downloaded).</exception>
    /// <exception cref="RalveRiaException">When the session cannot be unlocked for various reasons.</exception>
    /// <exception cref="RemoteException">When there was a remote error, for example when the user is not authorized.</exception>
    Task<SecureValue> RegisterDevice(
        SecureValue privateKey,
        DeviceRegistrationSettings settings,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Derives the device id for the given device secret.
    /// </summary>
    Guid DeriveDeviceId(SecureValue deviceSecret, CancellationToken ct);

    /// <summary>
    /// Closes the session.
    /// </summary>
    Task Close();

    /// <summary>
    /// Subscribes to receive event notifications.
    /// </summary>
    Task SubscribeToEventReceiver();

    /// <summary>
    /// Unsubscribes from event notifications.
    /// </summary>
    Task UnsubscribeFromEventReceiver();

    /// <summary>
    /// Starts the synchronization to make sure remote nodes are always up-to-date.
    /// </summary>
    void StartObservingRemote();

    /// <summary>
    /// Stops the synchronization for remote nodes.
    /// </summary>
    Task StopObservingRemote();

    /// <summary>
    /// Gets the storage quota for the logged in user.
    /// </summary>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    /// <returns>The user quota information.</returns>
    Task<UserQuota> GetQuota(CancellationToken cancellationToken = default);

    /// <summary>
    /// Notifies the client that the network reachability changed
    /// so that the sync flow should stop sending requests.
    /// </summary>
    /// <param name="isOnline">The network online status.</param>
    Task NotifyNetworkChanged(bool isOnline);

    /// <summary>
    /// Unlocks the shared share link and gets the root journal id.
    /// </summary>
    /// <param name="shareLinkId">The shared link identifier.</param>
    /// <param name="linkSecret">The secret value from the URL.</param>
    /// <param name="secureCode">The optional secure code.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    Task<ShareLinkUnlockResult> UnlockShareLink(
        Guid shareLinkId,
        SecureValue linkSecret,
        SecureValue secureCode,
        CancellationToken cancellationToken = default);
}
