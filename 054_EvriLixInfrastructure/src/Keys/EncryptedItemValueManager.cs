/*
 * Encrypts any value for a vault item and builds the key material needed to read it back.
 * GetEncryptedValue starts a model with a fresh signing key pair and volume key.
 * FillEncryptedValues then serializes the value to JSON, encrypts it under the volume key, signs
 * it with the item key and the current user's secret, and seals the volume key to the item public
 * key. Last, GetValueKey seals the item private key to the model's key chain, so holders of that
 * chain can unwrap it.
 */
using System;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Models;
using EvriLix.SystemBase.Utils;
using Newtonsoft.Json;
using Melranex.SecureData;
using Sodium;

namespace EvriLix.Infrastructure.Keys
{
    [AppScope(Scope.Singleton)]
    public class EncryptedItemValueManager : IEncryptedItemValueManager
    {
        public EncryptedItemValueModel GetEncryptedValue(object value, UnlockedKeyChain keyChain,
            UnlockedKeyChain currentUserKeyChain)
        {
            var model = new EncryptedItemValueModel
            {
                KeyPair = MySodium.GenerateSigningKeyPair(),
                VolumeKey = MySodium.GenerateVolumeKey().SecureCopy(),
                KeyChain = keyChain
            };

            return FillEncryptedValues(model, value, currentUserKeyChain);
        }

        public EncryptedItemValueModel FillEncryptedValues(EncryptedItemValueModel model, object value,
            UnlockedKeyChain currentUserKeyChain)
        {
            using (var secret = currentUserKeyChain.GetSecretBytes())
            {
                var encryptedValue =
                    MySodium.SecretEncrypt(JsonConvert.SerializeObject(value).ToBytes(), model.VolumeKey.Buffer)
                        .GetBytes().ToBase64();

                // The signatures below are made over the base64 text, while EncryptedValue keeps
                // the decoded raw bytes, so a verifier has to re-encode to base64 before checking
                // them.
                model.EncryptedValue = Convert.FromBase64String(encryptedValue);
                model.ValueSignature = MySodium.SignData(encryptedValue, model.KeyPair.PrivateKey);
                model.EditorSignature = MySodium.SignData(encryptedValue, secret.Buffer);
                model.EncryptedItemKey =
                    MySodium.SealCurvedEncrypt(model.VolumeKey.Buffer, model.KeyPair.PublicKey).Value;
            }

            // This runs after the secret's using block has closed, and GetValueKey opens its own
            // copy of the user secret.
            model.Key = GetValueKey(model.KeyChain, model.KeyPair, currentUserKeyChain);

            return model;
        }

        public EncryptedItemKeyModel GetValueKey(UserKeyChain keyChain, KeyPair keyPair,
            UnlockedKeyChain currentUserKeyChain)
        {
            using (var secret = currentUserKeyChain.GetSecretBytes())
            {
                var encryptedPrivateKey = MySodium.SealCurvedEncrypt(keyPair.PrivateKey, keyChain.PublicKey).Value;

                var itemSignature = MySodium.SignData(encryptedPrivateKey.ToBase64(), keyPair.PrivateKey);

                // Both signatures cover the same base64 text: one is made with the item's own
                // private key and one with the current user's secret.
                var sharerSignature = MySodium.SignData(encryptedPrivateKey.ToBase64(), secret.Buffer);

                return new EncryptedItemKeyModel
                {
                    EncryptedPrivateKey = encryptedPrivateKey,
                    ItemSignature = itemSignature,
                    SharerSignature = sharerSignature
                };
            }
        }
    }
}
