/*
 * Shared base for the item create and update services, holding their API client, item key service,
 * lock service, encryption manager and logger. CreateBaseItem turns a value model and a secret
 * model into a VaultItem ready for upload. It copies the ciphertexts, sealed keys and signatures
 * from both models and adds signatures that tie the secret to the value key pair. GetFolderId
 * places non-identity items in the root folder when one exists.
 */
using System;
using EvriLix.Api.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Models;
using EvriLix.Logging.Interfaces;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Keys
{
    public abstract class ItemManagementServiceBase
    {
        protected readonly IItemKeyService ItemKeyService;

        protected readonly IApiClient ApiClient;

        protected readonly IKeyChainLockService KeyChainLockService;

        protected readonly IEncryptedItemValueManager EncryptedItemValueManager;

        protected readonly IMelranexLogger Logger;

        protected ItemManagementServiceBase(IItemKeyService itemKeyService, IApiClient apiClient,
            IKeyChainLockService keyChainLockService, IEncryptedItemValueManager encryptedItemValueManager,
            IMelranexLogger logger)
        {
            ItemKeyService = itemKeyService;
            ApiClient = apiClient;
            KeyChainLockService = keyChainLockService;
            EncryptedItemValueManager = encryptedItemValueManager;
            Logger = logger;
        }
        
        /// <summary>
        /// Virtual, so a subclass can change which chain counts as the user's identity chain. Both
        /// subclasses call it rather than the lock service directly.
        /// </summary>
        protected virtual UnlockedKeyChain GetUserIdentityKeyChain()
        {
            return KeyChainLockService.GetUnlockedKeyChain();
        }

        protected async Task<VaultItem> CreateBaseItem(EncryptedItemValueModel encryptedValueModel,
            EncryptedItemValueModel encryptedSecretModel, UserKeyChain keyChain, Guid itemId,
            ItemType itemType = ItemType.SECRET)
        {
            // Signs the secret's ciphertext with the value key pair's private key, linking the two
            // halves of the item.
            var valueSecretSignature =
                MySodium.SignData(encryptedSecretModel.EncryptedValue, encryptedValueModel.KeyPair.PrivateKey);

            // An empty itemId is replaced by a new Guid, and any other id is kept as given.
            // IdentityKeyId, DekInfo and Version all come from the keyChain argument, which the
            // create service passes as the value key chain. ItemSecretSignature signs the base64
            // of the sealed secret private key with the value private key. ValueVersion and
            // SecretVersion come from two separate local DateTime.Now reads in round-trip "o"
            // format, so they can differ slightly.
            return new VaultItem
            {
                Id = itemId == Guid.Empty ? Guid.NewGuid() : itemId,
                Value = encryptedValueModel.EncryptedValue.ToStringValue(),
                EncryptedValueKey = encryptedValueModel.EncryptedItemKey,
                Type = itemType,
                PublicKey = encryptedValueModel.KeyPair.PublicKey,
                ValueSignature = encryptedValueModel.ValueSignature,
                EditorSignature = encryptedValueModel.EditorSignature,
                Secret = encryptedSecretModel.EncryptedValue.ToStringValue(),
                EncryptedSecretKey = encryptedSecretModel.EncryptedItemKey,
                SecretPublicKey = encryptedSecretModel.KeyPair.PublicKey,
                SecretSignature = encryptedSecretModel.ValueSignature,
                SecretEditorSignature = encryptedSecretModel.EditorSignature,
                ValueSecretSignature = valueSecretSignature,
                NewItemKey = new VaultItemKey
                {
                    IdentityKeyId = keyChain.Guid,
                    EncryptedItemPrivateKey = encryptedValueModel.Key.EncryptedPrivateKey,
                    ItemSignature = encryptedValueModel.Key.ItemSignature,
                    SharerSignature = encryptedValueModel.Key.SharerSignature,
                    EncryptedSecretPrivateKey = encryptedSecretModel.Key.EncryptedPrivateKey,
                    SecretSignature = encryptedSecretModel.Key.ItemSignature,
                    SecretSharerSignature = encryptedSecretModel.Key.SharerSignature,
                    ItemSecretSignature = MySodium.SignData(encryptedSecretModel.Key.EncryptedPrivateKey.ToBase64(),
                        encryptedValueModel.KeyPair.PrivateKey),
                    FolderId = await GetFolderId(itemType),
                    DekInfo = keyChain.DekInfo,
                    Version = keyChain.Version
                },
                DekInfo = keyChain.DekInfo,
                Version = keyChain.Version,
                ValueVersion = DateTime.Now.ToString("o"),
                SecretVersion = DateTime.Now.ToString("o")
            };
        }
        
        private async Task<Guid?> GetFolderId(ItemType itemType)
        {
            // A missing root folder or an identity item yields a null FolderId.
            var folder = await ItemKeyService.GetRootFolder();

            return folder == null || itemType == ItemType.IDENTITY ? null : folder.Id;
        }
    }
}
