using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Allows to unlock RalveRia session with various parameters.
/// </summary>
public interface IRalveRiaUnlocker
{
    /// <summary>
    /// Unlocks the session using a key pair with a private key.
    /// </summary>
    /// <param name="unlockedKeyPair">The EC key pair with a decrypted (plain-text) private key.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    Task Unlock(UserKeyPair unlockedKeyPair, CancellationToken cancellationToken = default);
}
