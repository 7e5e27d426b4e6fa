/*
 * Builds key chains for the current user's organization and unlocks the key chain of an item's
 * parent folder. An organization chain pairs the organization item's public or secret public key
 * with the DEK info and version of the user's own keychain. A parent chain is found by walking up
 * from the item through folder ids with IItemKeyService.GetVaultItem. The walk then comes back
 * down from the user's unlocked key chain, opening each folder's private key with the key of the
 * folder above it.
 */
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums.Vault.Organization;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Models.Vault;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using System.Security.Cryptography;
using EvriLix.Core.Extensions;
using EvriLix.Core.Keys;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.Keys
{
    [AppScope(Scope.SharedInstance, true, AppUsing.Tray)]
    public class KeyChainRetriever : IKeyChainRetriever
    {
        private readonly ICurrentUser _currentUser;
        private readonly IItemKeyService _itemKeyService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IKeyChainLockService _keyChainLockService;

        public KeyChainRetriever(
            ICurrentUser currentUser,
            IItemKeyService itemKeyService,
            IKeyChainLockService keyChainLockService,
            IKeyChainManager keyChainManager)
        {
            _currentUser = currentUser;
            _itemKeyService = itemKeyService;
            _keyChainLockService = keyChainLockService;
            _keyChainManager = keyChainManager;
        }

        /// <summary>
        /// Returns null when the user has no organization item. The chain holds only a public key,
        /// and its DEK info and version come from the user's keychain rather than the organization.
        /// </summary>
        public UserKeyChain RetrieveOrganizationKeyChain()
        {
            var organizationItem = _currentUser.User?.OrganizationKey?.Items?.FirstOrDefault(item => item.ItemType == OrganizationItemTypeEnum.Organization);
            if (organizationItem == null)
            {
                return null;
            }

            var keyChain = _keyChainManager.KeyChain;

            return new UserKeyChain(
                organizationItem.ItemId,
                _currentUser.User.OrganizationKey.OrganizationUuid,
                organizationItem.PublicKey,
                keyChain.DekInfo,
                keyChain.Version
            );
        }

        /// <summary>
        /// Same as RetrieveOrganizationKeyChain, but it carries the organization's secret public
        /// key.
        /// </summary>
        public UserKeyChain RetrieveOrganizationSecretKeyChain()
        {
            var organizationItem = _currentUser.User?.OrganizationKey?.Items?.FirstOrDefault(item => item.ItemType == OrganizationItemTypeEnum.Organization);
            if (organizationItem == null)
            {
                return null;
            }

            var keyChain = _keyChainManager.KeyChain;

            return new UserKeyChain(
                organizationItem.ItemId,
                _currentUser.User.OrganizationKey.OrganizationUuid,
                organizationItem.SecretPublicKey,
                keyChain.DekInfo,
                keyChain.Version
            );
        }

        public Task<UnlockedKeyChain?> RetrieveParentItemKeyChain(VaultSharableItem item)
        {
            return RetrieveParentItemKeyChain(item, isSecretKeyChain: false);
        }

        public Task<UnlockedKeyChain?> RetrieveParentItemSecretKeyChain(VaultSharableItem item)
        {
            return RetrieveParentItemKeyChain(item, isSecretKeyChain: true);
        }

        /// <summary>
        /// The secret flag chooses both which encrypted private key is opened at each level and
        /// which public key goes into each rebuilt chain.
        /// </summary>
        private async Task<UnlockedKeyChain?> RetrieveParentItemKeyChain(VaultSharableItem item, bool isSecretKeyChain)
        {
            var itemsStack = new Stack<VaultSharableItem>();

            // Process if the item has a parent otherwise we need to get the locker
            if (item.ActiveItemKey.FolderId.IsEmpty())
            {
                // An item with no parent folder is protected by the user's own unlocked chain,
                // which is returned as is.
                return _keyChainLockService.GetUnlockedKeyChain();
            }

            // The stack ends with the outermost folder on top. For example, with an item in folder
            // B inside top-level folder A, the stack is [B, A] with A on top, so A is opened first
            // with the user's key and then B with A's key.
            itemsStack.Push(await _itemKeyService.GetVaultItem(item.ActiveItemKey.FolderId!.Value));

            while (true)
            {
                var checkingItem = itemsStack.Peek();
                // A folder that can't be fetched ends the walk, and the chain can't be rebuilt.
                if (checkingItem == null)
                {
                    break;
                }

                var folderId = checkingItem.ActiveItemKey.FolderId;
                if (folderId == null)
                {
                    break;
                }

                var folderItem = await _itemKeyService.GetVaultItem(folderId.Value);
                itemsStack.Push(folderItem);
            }

            // The descent starts from the user's own unlocked chain, which opens the outermost
            // folder's key.
            var lastUnlocked = _keyChainLockService.GetUnlockedKeyChain();

            while (itemsStack.Count > 0)
            {
                var parentItem = itemsStack.Pop();

                // A null means a folder along the path couldn't be fetched, so the parent's keys
                // can't be rebuilt.
                if (parentItem == null)
                {
                    return null;
                }

                // The secret bytes are disposed at the end of each pass, after the next chain has
                // been built from them.
                using var lastSecretBytes = lastUnlocked.GetSecretBytes();

                if (lastSecretBytes is null)
                {
                    return null;
                }

                // A sealed-box decryption with the current level's secret and public key yields
                // this folder's private key.
                var privateKeyBytes = MySodium.SealCurvedDecrypt(
                    isSecretKeyChain ?
                        parentItem.ActiveItemKey.EncryptedSecretPrivateKey
                        : parentItem.ActiveItemKey.EncryptedItemPrivateKey,
                    lastSecretBytes.Buffer,
                    lastUnlocked.PublicKey)
                .Value;

                // The new chain is keyed by the folder id and the user keychain's Guid, and the
                // decrypted key is wrapped in a SecureValue under current-user data protection.
                lastUnlocked = new UnlockedKeyChain(
                    keyChain: new UserKeyChain(
                        parentItem.Id,
                        _keyChainManager.KeyChain.Guid,
                        isSecretKeyChain ? parentItem.SecretPublicKey : parentItem.PublicKey,
                        parentItem.DekInfo,
                        parentItem.Version
                    ),
                    secret: Melranex.SecureData.SecureValue.CreateAndDisposeSource(
                        privateKeyBytes,
                        DataProtectionScope.CurrentUser
                    )
                );
            }

            // Holds the chain of the item's direct parent, the last one built.
            return lastUnlocked;
        }
    }
}
