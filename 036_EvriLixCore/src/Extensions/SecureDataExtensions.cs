/*
 * Clones a SecureValue by reading out its bytes and creating a new protected value, with the
 * current-user scope unless a scope is given.
 */
using System.Security.Cryptography;
using Melranex.SecureData;

namespace EvriLix.Core.Extensions;

public static class SecureDataExtensions
{
    public static SecureValue Copy(this SecureValue secureValue)
    {
        // The using disposes the intermediate byte array once the copy is created.
        using var secureByteArray = secureValue.GetSecureByteArray(true);
        return SecureValue.Create(secureByteArray, DataProtectionScope.CurrentUser);
    }

    public static SecureValue Copy(this SecureValue secureValue, DataProtectionScope dpScope)
    {
        using var secureByteArray = secureValue.GetSecureByteArray(true);
        return SecureValue.Create(secureByteArray, dpScope);
    }
}
