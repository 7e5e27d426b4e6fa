using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Contracts.Handlers;

internal interface IKeyPairLoader
{
    /// <summary>
    /// Loads the user's key pair if it is not loaded yet.
    /// </summary>
    Task<KeyPairLoadResult> LoadKeyPair();
}
