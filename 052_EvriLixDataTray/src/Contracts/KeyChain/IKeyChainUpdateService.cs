/*
 * Declares key chain updates for recovery keys and master passwords. Three run asynchronously,
 * while RecoverMasterPassword is synchronous and returns a Result.
 */
using System.Threading.Tasks;

using Melranex.SecureData;

using EvriLix.Core.Functional;

namespace EvriLix.Data.Tray.Contracts.KeyChain;

public interface IKeyChainUpdateService
{
    Task<bool> UpdateKeychainWithNewRecoveryKey(SecureValue recoveryKey);

    Task<bool> UnlockKeyChainForNewRecoveryKey(SecureValue password);

    Task<Result> ResetMasterPassword(SecureValue password);

    Result RecoverMasterPassword(SecureValue recoveryKey);
}
