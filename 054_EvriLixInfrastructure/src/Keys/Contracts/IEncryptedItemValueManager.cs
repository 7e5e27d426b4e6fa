/*
 * Builds encrypted item value models and item keys. Each method takes the current user's unlocked
 * keychain alongside the target keychain, value or Sodium KeyPair.
 */
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Models;
using Sodium;

namespace EvriLix.Infrastructure.Keys.Contracts
{
    public interface IEncryptedItemValueManager
    {
        EncryptedItemValueModel GetEncryptedValue(
            object value,
            UnlockedKeyChain keyChain,
            UnlockedKeyChain currentUserKeyChain);


        EncryptedItemValueModel FillEncryptedValues(
            EncryptedItemValueModel model,
            object value,
            UnlockedKeyChain currentUserKeyChain);

        EncryptedItemKeyModel GetValueKey(
            UserKeyChain keyChain,
            KeyPair keyPair,
            UnlockedKeyChain currentUserKeyChain);
    }
}
