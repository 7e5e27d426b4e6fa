/*
 * Creates a random 32-byte secret, writes it to disk encrypted for the current Windows user, and
 * pushes the raw bytes to a static stream shared by all instances.
 */
using System.Security.Cryptography;

using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Data;

using R3;

using Sodium;

namespace EvriLix.Authentication.Services;

public class SingleInstanceSecretStore : ISingleInstanceSecretStore
{
    private static readonly Subject<byte[]> _secretChanges = new();
    public static readonly string FILE_WITH_SECRET = Path.Combine(AppConstants.APP_DATA_PATH, "pipe");

    public static Observable<byte[]> SecretChanges => _secretChanges.AsObservable();

    public void SetSecret()
    {
        var originalSecret = SodiumCore.GetRandomBytes(32);
        var protectedSecret = ProtectedData.Protect(originalSecret, null, DataProtectionScope.CurrentUser);
        File.WriteAllBytes(FILE_WITH_SECRET, protectedSecret);

        // Subscribers receive the unencrypted bytes, while the file holds only the protected form.
        _secretChanges.OnNext(originalSecret);
    }
}
