/*
 * Attaches an organization key entry to a vault item while the organization user has no root
 * folder yet. It retrieves the organization key chain, the organization secret key chain and the
 * unlocked user key chain, then asks IEncryptedItemValueManager for a wrapped key model for the
 * value and one for the secret. It signs the wrapped secret key with the value's private key and
 * stores everything as item.OrganizationKey. When the user has no organization key or a root
 * folder already exists, the item is left untouched.
 */
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Keys.Contracts.VaultItems;
using EvriLix.Infrastructure.Models;
using IKeyChainRetriever = EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainRetriever;

namespace EvriLix.Organization.Services
{
    public class RootFolderItemService : IVaultItemModifyService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IEncryptedItemValueManager _encryptedItemValueManager;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IKeyChainRetriever _keyChainRetriever;
        private readonly IItemKeyService _itemKeyService;

        public RootFolderItemService(ICurrentUser currentUser,
                                     IItemKeyService itemKeyService,
                                     IKeyChainLockService keyChainLockService,
                                     IEncryptedItemValueManager encryptedItemValueManager,
                                     IKeyChainRetriever keyChainRetriever)
        {
            _currentUser = currentUser;
            _encryptedItemValueManager = encryptedItemValueManager;
            _itemKeyService = itemKeyService;
            _keyChainLockService = keyChainLockService;
            _keyChainRetriever = keyChainRetriever;
        }

        public async Task ModifyItemFields(VaultItem item, EncryptedItemValueModel encryptedValue, EncryptedItemValueModel encryptedSecret)
        {
            // IsValid awaits a root folder lookup on every call; once GetRootFolder returns a
            // folder, items are no longer modified here.
            if (!await IsValid())
            {
                return;
            }

            var shareOrganizationKey = _keyChainRetriever.RetrieveOrganizationKeyChain();
            var shareOrganizationSecretKey = _keyChainRetriever.RetrieveOrganizationSecretKeyChain();
            var unlockedKeyChain = _keyChainLockService.GetUnlockedKeyChain();

            // The same unlocked key chain serves both models: the value key pair goes with the
            // organization key chain, and the secret key pair with the organization secret key
            // chain.
            var sharedKeyModel = _encryptedItemValueManager.GetValueKey(shareOrganizationKey, encryptedValue.KeyPair, unlockedKeyChain);
            var sharedSecretKeyModel = _encryptedItemValueManager.GetValueKey(shareOrganizationSecretKey, encryptedSecret.KeyPair, unlockedKeyChain);

            // The encrypted secret private key is signed with the value's private key, and that
            // signature is stored as ItemSecretSignature.
            var signedSecretEncryptedPrivateKey = MySodium.SignData(sharedSecretKeyModel.EncryptedPrivateKey.ToBase64(), encryptedValue.KeyPair.PrivateKey);
            item.OrganizationKey = new VaultItemKey
            {
                IdentityKeyId = System.Guid.Empty,
                EncryptedItemPrivateKey = sharedKeyModel.EncryptedPrivateKey,
                ItemSignature = sharedKeyModel.ItemSignature,
                SharerSignature = sharedKeyModel.SharerSignature,
                EncryptedSecretPrivateKey = sharedSecretKeyModel.EncryptedPrivateKey,
                SecretSignature = sharedSecretKeyModel.ItemSignature,
                SecretSharerSignature = sharedSecretKeyModel.SharerSignature,
                ItemSecretSignature = signedSecretEncryptedPrivateKey,
                DekInfo = encryptedValue.KeyChain.DekInfo,
                Version = encryptedValue.KeyChain.Version,
                FolderId = shareOrganizationKey.IdentityId
            };
        }

        /// <summary>
        /// The same organization key check as OrganizationItemService, but gated on the absence of
        /// a root folder rather than on the item's own organization key UUID.
        /// </summary>
        private async Task<bool> IsValid()
        {
            return _currentUser.User.OrganizationKey != null &&
                   await _itemKeyService.GetRootFolder() == null;
        }
    }
}
