/*
 * Keeps a per-user device secret in the Windows credential store, sealed so that only the holder
 * of the user's key pair can read it back. Saving encrypts the secret with the key pair's public
 * key, Base64-encodes the result and writes it as the credential's password. Reading reverses
 * those steps with the key pair's secret and public key. Both directions find the entry through
 * GetEntryKey, which depends on the current user's Id, so a secret saved under one user is not
 * found while another user is current.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Authentication;

internal class DeviceSecretStorage : IDeviceSecretStorage
{
    private readonly IWindowsCredentialsManager _windowsCredentialsManager;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly ISodium _sodium;

    public DeviceSecretStorage(IWindowsCredentialsManager windowsCredentialsManager,
                               ICurrentUserProvider currentUserProvider,
                               ISodium sodium)
    {
        _windowsCredentialsManager = windowsCredentialsManager;
        _currentUserProvider = currentUserProvider;
        _sodium = sodium;
    }

    public void SaveSecret(UserKeyPair keyPair, SecureValue deviceSecret)
    {
        // The sealed value and its byte copy are disposed when the method returns; only the Base64
        // string is passed on to the credential manager.
        using var sealedDeviceSecret = AsymmetricEncryptSecret(keyPair, deviceSecret);
        using var sealedBytes = sealedDeviceSecret.GetSecureByteArray();
        var base64SealedSecret = Convert.ToBase64String(sealedBytes.Buffer);

        _windowsCredentialsManager.WriteCredential(
            GetEntryKey(),
            string.Empty,
            base64SealedSecret,
            CredentialPersistence.LocalMachine);
    }

    public bool TryGetSecret(UserKeyPair keyPair, [NotNullWhen(true)] out SecureValue? deviceSecret)
    {
        var sealedSecretCredential = _windowsCredentialsManager.ReadCredential(GetEntryKey());

        // A missing entry for the current user returns false with a null secret, which
        // RalveRiaUnlocker treats as the cue to register a new device.
        if (sealedSecretCredential is null)
        {
            deviceSecret = null;
            return false;
        }

        // Convert.FromBase64String throws FormatException when the stored text is not valid
        // Base64.
        using var sealedDeviceSecret = SecureValue.CreateAndDisposeSource(
            Convert.FromBase64String(sealedSecretCredential.Password));

        deviceSecret = AsymmetricDecryptSecret(keyPair, sealedDeviceSecret);
        return true;
    }

    private SecureValue AsymmetricEncryptSecret(UserKeyPair keyPair, SecureValue deviceSecret)
    {
        using var deviceSecretBytes = deviceSecret.GetSecureByteArray();

        var sealedDataBytes = _sodium.SealCurvedEncrypt(deviceSecretBytes.Buffer, keyPair.PublicKey);
        return SecureValue.CreateAndDisposeSource(sealedDataBytes);
    }

    private SecureValue AsymmetricDecryptSecret(UserKeyPair keyPair, SecureValue deviceSecret)
    {
        using var deviceSecretBytes = deviceSecret.GetSecureByteArray();

        return _sodium.SealCurvedDecrypt(deviceSecretBytes.Buffer, keyPair.Secret, keyPair.PublicKey);
    }

    /// <summary>
    /// One entry per user id, for example "EvriLix/DeviceSecret-42", so users on one machine keep
    /// separate secrets.
    /// </summary>
    private string GetEntryKey() => $"EvriLix/DeviceSecret-{_currentUserProvider.User.Id}";
}
