/*
 * Converts between vault identity records, trusted public-key records and key chains. ToKeyChain
 * builds a UserKeyChain from an identity's first key, or from a trusted public key alone.
 * ToIdentity and ToUpdateIdentityRequest build outgoing payloads. In both, the base64 text of the
 * encrypted private and recovery keys is signed with the key chain's secret bytes.
 */
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Api.Contracts;

namespace EvriLix.Infrastructure.Helpers
{
    public static class IdentityHelper
    {
        public static UserKeyChain ToKeyChain(this VaultIdentity identity)
        {
            // Only the first key of the identity is used; an identity with no keys gives null
            // rather than throwing.
            var key = identity.Keys.FirstOrDefault();

            if (key is null)
            {
                return null;
            }

            // The key chain is created with the trust flag set and a local-time timestamp.
            return new UserKeyChain(identity.Id, key.Id, key.PublicKey, key.EncryptedPrivateKey, key.EncryptedRecoveryKey, key.Salt, key.DekInfo, true, System.DateTime.Now, key.Version);
        }

        /// <summary>
        /// A trusted public key has no key id, encrypted keys or salt. A new random id is made,
        /// those values are null, and DekInfo is set to the fixed cipher name.
        /// </summary>
        public static UserKeyChain ToKeyChain(PublicKeysWithTrust key)
        {
            return new
            (
                key.IdentityId,
                System.Guid.NewGuid(),
                key.PublicKey,
                null,
                null,
                null,
                "XChaCha20-Poly1305-IETF",
                true,
                System.DateTime.Now,
                key.Version
            );
        }

        public static VaultIdentity ToIdentity(this UnlockedKeyChain keyChain)
        {
            // Despite its name, publicKey holds the secret bytes used for signing. It is disposed
            // when the block exits, after both signatures are computed.
            using (var publicKey = keyChain.GetSecretBytes())
            {
                return new VaultIdentity
                {
                    Id = keyChain.IdentityId,
                    Keys = new List<IdentityKey>
                    {
                        new IdentityKey
                        {
                            Id = keyChain.Guid,
                            PublicKey = keyChain.PublicKey,
                            EncryptedPrivateKey = keyChain.EncryptedPrivateKey,
                            EncryptedRecoveryKey = keyChain.EncryptedRecoveryKey,
                            PrivateSignature = Core.Functional.Cryptography.MySodium.SignData(keyChain.EncryptedPrivateKey.GetBytes().ToBase64(), publicKey.Buffer),
                            RecoverySignature = Core.Functional.Cryptography.MySodium.SignData(keyChain.EncryptedRecoveryKey.GetBytes().ToBase64(), publicKey.Buffer),
                            Salt = keyChain.Salt,
                            DekInfo = "XChaCha20-Poly1305-IETF",
                            Version = keyChain.Version
                        }
                    }
                };
            }
        }

        public static IdentityUpdateRequest ToUpdateIdentityRequest(this UnlockedKeyChain keyChain)
        {
            using (var publicKey = keyChain.GetSecretBytes())
            {
                // Unlike ToIdentity, the update request carries only the key id, the encrypted
                // keys and their signatures: no public key, salt, DekInfo or version.
                return new IdentityUpdateRequest
                {
                    Id = keyChain.IdentityId,
                    Keys = new List<IdentityUpdateKey>
                    {
                        new IdentityUpdateKey
                        {
                            Id = keyChain.Guid,
                            EncryptedPrivateKey = keyChain.EncryptedPrivateKey,
                            EncryptedRecoveryKey = keyChain.EncryptedRecoveryKey,
                            PrivateSignature = Core.Functional.Cryptography.MySodium.SignData(keyChain.EncryptedPrivateKey.GetBytes().ToBase64(), publicKey.Buffer),
                            RecoverySignature = Core.Functional.Cryptography.MySodium.SignData(keyChain.EncryptedRecoveryKey.GetBytes().ToBase64(), publicKey.Buffer),
                        }
                    }
                };
            }
        }
    }
}
