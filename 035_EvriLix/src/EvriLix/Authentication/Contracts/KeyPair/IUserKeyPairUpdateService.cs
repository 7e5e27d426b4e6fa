/*
 * Produces an updated key pair for a new master key, given with the recovery key, or for a new
 * recovery key, given with the master key.
 */
using EvriLix.Shared.Data;
using Melranex.SecureData;
using EvriLix.Shared.Data.Enums;

namespace EvriLix.Authentication.Contracts.KeyPair;

internal interface IUserKeyPairUpdateService
{
    Task<UserKeyPair> UpdateMasterKey(SecureValue recoveryKey, SecureValue newMasterKey, UserKeyPair keyPair);
    Task<UserKeyPair> UpdateRecoveryKey(SecureValue newRecoveryKey, SecureValue masterKey, UserKeyPair keyPair);
}
