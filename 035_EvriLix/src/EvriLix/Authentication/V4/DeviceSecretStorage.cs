/*
 * Keeps a per-user device secret in the Windows credential store, encrypted with the user's public
 * key. SaveSecret encrypts the secret, base64-encodes it and writes it as the credential password.
 * TryGetSecret reads that credential, decodes it and decrypts it with the key pair's secret and
 * public key. Both calls therefore need the same key pair and the same current user.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Authentication.Contracts;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Contracts.WindowsCredentials;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication.V4;

internal class DeviceSecretStorage : IDeviceSecretStorage
{
    private readonly IWindowsCredentialsManager _windowsCredentialsManager;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly ISodium _sodium;

    public DeviceSecretStorage(IWindowsCredentialsManager windowsCredentialsManager, ICurrentUserProvider currentUserProvider, ISodium sodium)
    {
        _windowsCredentialsManager = windowsCredentialsManager;
        _currentUserProvider = currentUserProvider;
        _sodium = sodium;
    }

    public void SaveSecret(UserKeyPair keyPair, SecureValue deviceSecret)
    {
        using SecureValue encryptedInMemory = AsymmetricEncryptSecret(keyPair, deviceSecret);

        using SecureByteArray encryptedSecret = encryptedInMemory.GetSecureByteArray(true);
        string secretBase64 = Convert.ToBase64String(encryptedSecret.Buffer);
        // The entry key depends on the current user's Id. The user name is left empty, so only the
        // password carries data.
        _windowsCredentialsManager.WriteCredential(GetEntryKey(), string.Empty, secretBase64);
    }

    public bool TryGetSecret(UserKeyPair keyPair, [NotNullWhen(true)] out SecureValue? deviceSecret)
    {
        Credential? credential = _windowsCredentialsManager.ReadCredential(GetEntryKey());
        // A missing credential means no secret has been saved for this user yet. A stored value
        // that is not valid base64 makes Convert.FromBase64String throw a FormatException out of
        // this method.
        if (credential is null)
        {
            deviceSecret = null;
            return false;
        }
        using SecureValue encryptedInMemory = SecureValue.CreateAndDisposeSource(Convert.FromBase64String(credential.Password));

        deviceSecret = AsymmetricDecryptSecret(keyPair, encryptedInMemory);
        return true;
    }

    private SecureValue AsymmetricEncryptSecret(UserKeyPair keyPair, SecureValue deviceSecret)
    {
        using SecureByteArray secretArray = deviceSecret.GetSecureByteArray(true);
        return SecureValue.CreateAndDisposeSource(_sodium.SealCurvedEncrypt(secretArray.Buffer, keyPair.PublicKey));
    }

    private SecureValue AsymmetricDecryptSecret(UserKeyPair keyPair, SecureValue deviceSecret)
    {
        using SecureByteArray secretArray = deviceSecret.GetSecureByteArray(true);
        return _sodium.SealCurvedDecrypt(secretArray.Buffer, keyPair.Secret, keyPair.PublicKey);
    }

    private string GetEntryKey()
    {
        // For a user with Id 42 the key is "EvriLix/DeviceSecret-42", which gives each user a
        // separate entry.
        return $"EvriLix/DeviceSecret-{_currentUserProvider.User.Id}";
    }
}
