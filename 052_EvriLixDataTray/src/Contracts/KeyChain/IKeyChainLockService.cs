/*
 * Declares the contract for holding a password and unlocking a user key chain. Password inputs and
 * ExtendPassword's output are SecureValue, and the set, validate and check calls report success as
 * a bool. UnlockKeyChain and GetUnlockedKeyChain return an UnlockedKeyChain. Several members take
 * no arguments, so they act on state kept by the implementation.
 */
using Melranex.SecureData;

using EvriLix.Data.Contracts;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Data.Tray.Contracts.KeyChain;

public interface IKeyChainLockService
{
    bool IsPasswordSet();

    bool NeedsPassword();

    bool IsRecoveryKeyValid(SecureValue recoveryKey);

    SecureValue ExtendPassword(SecureValue password);

    bool SetPassword(SecureValue password);

    bool SetPasswordAndValidate(SecureValue password);

    bool SetExtendedPasswordAndValidate(SecureValue extendedPassword, bool clearAfterValidation);

    bool SetKeyChainAndUnlock(UserKeyChain keys);

    bool SetSecretAndUnlock(SecureValue userSecret);

    bool ValidateMasterPassword(SecureValue password, IUser user, UserKeyChain keychain);

    bool TryDecryptPrivateKey();
    
    void ClearPassword();

    SecureValue GetExtendedPassword();

    UnlockedKeyChain UnlockKeyChain(UserKeyChain keyChain);

    UnlockedKeyChain GetUnlockedKeyChain();
    
    void SetUnlockedKeyChain(UnlockedKeyChain unlockedKeyChain);

    void ActivateCurrentKeyChain();
}
