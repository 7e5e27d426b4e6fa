/*
 * Produces the key material that lets another party open a locker item. For each recipient it
 * decrypts the item's private key and secret private key with the parent item's two key chains and
 * re-encrypts each to the recipient's public keys. It then signs the resulting ciphertexts with
 * the item keys and with the current user's key chain secret. Recipients can be a temporary link
 * identity, group items, or users with public keys. Invitees without accounts get only a signature
 * over their email and the item id. In each call, both parent key chains are fetched concurrently
 * once and reused for every recipient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.UserSession;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;
using EvriLix.Share.Models.ShareLockerViaLink;

namespace EvriLix.Share.Services
{
    public class ShareKeysRetriever : IShareKeysRetriever
    {
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly ICurrentUser _currentUser;
        private readonly IKeyChainRetriever _keyChainRetriever;

        public ShareKeysRetriever(IKeyChainLockService keyChainLockService, IKeyChainManager keyChainManager, IKeyChainRetriever keyChainRetriever, ICurrentUser currentUser)
        {
            _keyChainLockService = keyChainLockService;
            _keyChainManager = keyChainManager;
            _keyChainRetriever = keyChainRetriever;
            _currentUser = currentUser;
        }

        public async Task<VaultItemShareKey> GetLockerShareViaLinkKey(VaultSharableItem item, TemporaryIdentity temporaryIdentity)
        {
            var keyChainTask = _keyChainRetriever.RetrieveParentItemKeyChain(item);
            var secretKeyChainTask = _keyChainRetriever.RetrieveParentItemSecretKeyChain(item);

            await Task.WhenAll(keyChainTask, secretKeyChainTask);

            // The temporary identity's public key is used for both encryptions, and no email or
            // folder is set.
            return GetVaultItemShareKeys(item, keyChainTask.Result, secretKeyChainTask.Result, temporaryIdentity.PublicKey, temporaryIdentity.PublicKey, null, temporaryIdentity.IdentityKeyId);
        }

        public async Task<VaultItemShareKey[]> GetShareKeys(VaultSharableItem item, VaultGroupItem[] groupItems)
        {
            if (groupItems.Length == 0)
            {
                // An empty input returns before any key chain is retrieved.
                return Array.Empty<VaultItemShareKey>();
            }

            var keyChainTask = _keyChainRetriever.RetrieveParentItemKeyChain(item);
            var secretKeyChainTask = _keyChainRetriever.RetrieveParentItemSecretKeyChain(item);

            await Task.WhenAll(keyChainTask, secretKeyChainTask);

            // Each group gets its own public and secret public keys and its id as folder id. The
            // email is the current user's, and the identity id is the current key chain's id.
            return groupItems.SelectToArray(k => GetVaultItemShareKeys(item, keyChainTask.Result, secretKeyChainTask.Result, k.PublicKey, k.SecretPublicKey, _currentUser.User.Email, _keyChainManager.KeyChain.Guid, k.Id));
        }

        public async Task<VaultItemShareKey[]> GetShareKeys(VaultSharableItem item, PublicKeysWithTrust[] keys)
        {
            if (keys.Length == 0)
            {
                return Array.Empty<VaultItemShareKey>();
            }

            var keyChainTask = _keyChainRetriever.RetrieveParentItemKeyChain(item);
            var secretKeyChainTask = _keyChainRetriever.RetrieveParentItemSecretKeyChain(item);

            await Task.WhenAll(keyChainTask, secretKeyChainTask);

            // A user's root-folder keys are used when present; otherwise the user's public key
            // serves for both encryptions and the folder id is null.
            return keys.SelectToArray(k => GetVaultItemShareKeys(item, keyChainTask.Result, secretKeyChainTask.Result, k.RootFolder?.PublicKey ?? k.PublicKey, k.RootFolder?.SecretPublicKey ?? k.PublicKey, k.Email, k.IdentityKeyId, k.RootFolder?.ItemId));
        }

        public VaultItemPendingShare[] GetNonExistingUsersShareKeys(Guid itemId, IEnumerable<string> emails)
        {
            var list = new List<VaultItemPendingShare>();
            // A null or empty email list returns an empty array without unlocking the key chain.
            if (emails is null || !emails.Any())
            {
                return list.ToArray();
            }

            // One secret-bytes wrapper is shared by every email and disposed when the method
            // returns.
            using var secretKeyBytes = _keyChainLockService.GetUnlockedKeyChain().GetSecretBytes();
            foreach (var email in emails)
            {
                list.Add(new VaultItemPendingShare
                {
                    Email = email,
                    Signature = MySodium.SignData((email + itemId).ToBytes(), secretKeyBytes.Buffer),
                    DekInfo = "XChaCha20-Poly1305-IETF",
                    Version = _keyChainManager.KeyChain.Version 
                });
            }

            return list.ToArray();
        }

        /// <summary>
        /// Builds one recipient's share key. It needs the item to have an active item key, since
        /// the null-forgiving operator only silences the compiler, and it relies on each decrypt
        /// and encrypt result exposing its Value.
        /// </summary>
        private VaultItemShareKey GetVaultItemShareKeys(VaultSharableItem item, Data.UnlockedKeyChain keyChain, Data.UnlockedKeyChain secretKeyChain, byte[] publicKey, byte[] secretPublicKey, string keyEmail, Guid identityKeyId, Guid? folderId = null)
        {
            // The sender's key chain is read on each call; its secret signs the ciphertexts, and
            // its version is stamped on the result.
            var parentKeyChain = _keyChainLockService.GetUnlockedKeyChain();
            using var senderSecretKey = parentKeyChain.GetSecretBytes();
            using var oldOwnerSecretKey = keyChain.GetSecretBytes();
            using var oldSecretSecretKey = secretKeyChain.GetSecretBytes();

            // Recovers the item private key with the owner key chain, then encrypts it to the
            // recipient's public key.
            var itemSecretKeyBytes = MySodium.SealCurvedDecrypt(item.ActiveItemKey!.EncryptedItemPrivateKey, oldOwnerSecretKey.Buffer, keyChain.PublicKey).Value;
            var encryptedItemPrivateKeyForUser = MySodium.SealCurvedEncrypt(itemSecretKeyBytes, publicKey).Value;
            // Both signatures cover the base64 text of the ciphertext: one uses the item private
            // key, the other the sender's secret.
            var itemSignature = MySodium.SignData(encryptedItemPrivateKeyForUser.ToBase64(), itemSecretKeyBytes);
            var sharerSignature = MySodium.SignData(encryptedItemPrivateKeyForUser.ToBase64(), senderSecretKey.Buffer);

            var itemSecretSecretKeyBytes = MySodium.SealCurvedDecrypt(item.ActiveItemKey.EncryptedSecretPrivateKey, oldSecretSecretKey.Buffer, secretKeyChain.PublicKey).Value;
            var encryptedSecretPrivateKeyForUser = MySodium.SealCurvedEncrypt(itemSecretSecretKeyBytes, secretPublicKey).Value;
            var secretSignature = MySodium.SignData(encryptedSecretPrivateKeyForUser.ToBase64(), itemSecretSecretKeyBytes);
            var secretSharerSignature = MySodium.SignData(encryptedSecretPrivateKeyForUser.ToBase64(), senderSecretKey.Buffer);
            // The secret-key ciphertext is signed a third time with the item private key, in
            // addition to its own key and the sender's secret.
            var itemSecretSignature = MySodium.SignData(encryptedSecretPrivateKeyForUser.ToBase64(), itemSecretKeyBytes);

            return new VaultItemShareKey
            {
                Email = keyEmail,
                IdentityKeyId = identityKeyId,
                EncryptedItemPrivateKey = encryptedItemPrivateKeyForUser,
                ItemSignature = itemSignature,
                SharerSignature = sharerSignature,
                EncryptedSecretPrivateKey = encryptedSecretPrivateKeyForUser,
                SecretSignature = secretSignature,
                SecretSharerSignature = secretSharerSignature,
                ItemSecretSignature = itemSecretSignature,
                DekInfo = "XChaCha20-Poly1305-IETF",
                Version = parentKeyChain.Version,
                FolderId = folderId
            };
        }
    }
}
