using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Core.Contracts.CloudKeys
{
    /// <summary>
    /// Moves the cloud keys from the legacy key chain to the identity key chain: reads the legacy
    /// key chain, decrypts the keys stored with it and stores them sealed to the current key chain.
    /// </summary>
    public interface ICloudKeysHealer
    {
        Task<Result<UserKeyChain>> RetrieveLegacyKeyChain();

        Task<byte[]> GetDecryptedLegacyCloudKeys(UserKeyChain legacyKeyChain);

        Task EncryptKeysWithIdentityKeyChainAndStore(byte[] decryptedCloudKeyBytes);

        Task EncryptKeysWithIdentityKeyChainAndStore(string decryptedCloudKeyString);
    }
}
