/*
 * Loads the user key pair and reports the outcome as a KeyPairLoadResult.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Contracts.KeyPair;

internal interface IUserKeyPairLoadService
{
    Task<KeyPairLoadResult> LoadKeyPair();
}
