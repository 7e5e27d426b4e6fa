/*
 * Builds a new user key pair from a recovery key and a master password.
 */
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication.Contracts.KeyPair;

internal interface IUserKeyPairCreateService
{
    Task<UserKeyPair> GenerateKeyPair(SecureValue recoveryKey, SecureValue masterPassword);
}
