/*
 * Stores a device secret per user key pair; when TryGetSecret returns true, its out secret is
 * non-null.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication.Contracts;

internal interface IDeviceSecretStorage
{
    void SaveSecret(UserKeyPair keyPair, SecureValue deviceSecret);

    bool TryGetSecret(UserKeyPair keyPair, [NotNullWhen(true)] out SecureValue? deviceSecret);
}
