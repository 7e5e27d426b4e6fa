/*
 * Reverses the item encryption to recover a typed value. Decrypt unseals the item private key with
 * the parent key chain's secret and uses it to unseal the volume key. It then decrypts the base64
 * Value with that key and deserializes the JSON into T. Any exception becomes a failed Result, and
 * both recovered keys are zeroed in the finally block.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Melranex.SecureData;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Contracts.Organizations;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Models;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using Newtonsoft.Json;
using IKeyChainRetriever = EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainRetriever;

namespace EvriLix.Infrastructure.Keys
{
    public class ItemDecryptionService
    {
        private readonly IKeyChainRetriever _keyChainRetriever;
        private readonly IKeyChainManager _keyChainManager;

        public ItemDecryptionService(IKeyChainManager keyChainManager, IKeyChainRetriever keyChainRetriever)
        {
            _keyChainManager = keyChainManager;
            _keyChainRetriever = keyChainRetriever;
        }

        public async Task<Result<T>> Decrypt<T>(VaultSharableItem item)
        {
            byte[] itemPrivateKey = null;
            byte[] itemKey = null;

            try
            {
                // Stops before any key chain lookup when no key chain secret is set.
                if (!_keyChainManager.IsKeyChainSecretSet()) return Result.Fail<T>("");

                var keyChainWithKey = await _keyChainRetriever.RetrieveParentItemKeyChain(item);

                using (var secret = keyChainWithKey.GetSecretBytes())
                {
                    // The secret buffer is disposed when this block ends, right after the item
                    // private key has been recovered.
                    if (secret == null) return Result.Fail<T>("");

                    itemPrivateKey = MySodium.SealCurvedDecrypt(item.ActiveItemKey.EncryptedItemPrivateKey,
                        secret.Buffer, keyChainWithKey.PublicKey).Value;
                }

                // This is the second layer. The volume key was sealed to the item's own public
                // key, so opening it needs the item private key from above together with that
                // public key.
                var sealResult = MySodium.SealCurvedDecrypt(item.EncryptedValueKey, itemPrivateKey, item.PublicKey);

                itemKey = sealResult.Value;

                var encryptedData = new EncryptedData(item.Value.Base64ToBinary());

                var secretDecryptResult = MySodium.SecretDecrypt(encryptedData, itemKey);

                return Result.Ok(JsonConvert.DeserializeObject<T>(secretDecryptResult.ToUTF8StringValue()));
            }
            catch (Exception e)
            {
                return Result.Fail<T>(e);
            }
            finally
            {
                // Runs on every return and every exception; on the early returns both arrays are
                // still null.
                SecureByteArray.Zero(itemPrivateKey);
                SecureByteArray.Zero(itemKey);
            }
        }
    }
}
