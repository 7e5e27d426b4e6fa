/*
 * Declares saving and reading a device secret protected with a user's key pair; reading reports
 * absence through its return value.
 */
using EvriLix.Shared.Data;
using Melranex.SecureData;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Authentication;

internal interface IDeviceSecretStorage
{
    void SaveSecret(UserKeyPair keyPair, SecureValue deviceSecret);
    bool TryGetSecret(UserKeyPair keyPair, [NotNullWhen(true)] out SecureValue? deviceSecret);
}
