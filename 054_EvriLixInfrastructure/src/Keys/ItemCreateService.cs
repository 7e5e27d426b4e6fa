/*
 * Builds new vault items and uploads them. CreateItem calls GenerateItem, which picks key chains
 * for the item's value and secret: the user's identity chain for identity items, otherwise the
 * root folder's chain, or the identity chain when there is no root folder. GenerateItem encrypts
 * the content once per chain, assembles the VaultItem through the base class and runs every
 * registered modify service on it. SendCreateRequest then posts the item to the API. The encrypted
 * models are disposed on every path, and CreateItem turns any exception into a failed Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Api.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Keys.Contracts.VaultItems;
using EvriLix.Infrastructure.Models;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using IKeyChainRetriever = EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainRetriever;

namespace EvriLix.Infrastructure.Keys
{
    public class ItemCreateService : ItemManagementServiceBase, IItemCreateService
    {
        /// <summary>
        /// FillAdditionalItemFields runs every registration at the same time against each new item,
        /// so the order in which they finish is not fixed.
        /// </summary>
        private readonly IEnumerable<IVaultItemModifyService> _vaultItemModifyServices;
        private readonly IKeyChainRetriever _keyChainRetriever;
        private readonly IItemKeyService _itemKeyService;

        public ItemCreateService(IKeyChainRetriever keyChainRetriever, IItemKeyService itemKeyService, IApiClient apiClient, IKeyChainLockService keyChainLockService,
            IEnumerable<IVaultItemModifyService> vaultItemModifyServices, 
            IEncryptedItemValueManager encryptedItemValueManager, IMelranexLogger logger) : 
            base(itemKeyService, apiClient, keyChainLockService, encryptedItemValueManager, logger)
        {
            _keyChainRetriever = keyChainRetriever;
            _itemKeyService = itemKeyService;
            _vaultItemModifyServices = vaultItemModifyServices;
        }

        public async Task<Result> CreateItem(object content, Guid itemId, ItemType itemType)
        {
            try
            {
                // Exceptions from key lookup, encryption or the modify services land in the catch
                // below. Failures that the API reports come back as a failed Result without
                // throwing.
                var vaultItem = await GenerateItem(content, itemId, itemType);

                return await SendCreateRequest(new List<VaultItem>{ vaultItem });
            }
            catch (Exception e)
            {
                // The exception itself is not logged here; it travels only inside the returned
                // Result.
                Logger.Error("Failed to create an item");
                return Result.Fail(e);
            }
        }

        public async Task<VaultItem> GenerateItem(object content, Guid itemId, ItemType itemType)
        {
            EncryptedItemValueModel encryptedValue = null;
            EncryptedItemValueModel encryptedSecret = null;

            try
            {
                var userKeyChain = GetUserIdentityKeyChain();

                var keyChainToUse = GetCorrectKeyChain(itemType);

                var secretKeyChainToUse = GetCorrectSecretKeyChain(itemType);

                // Both lookups run at the same time. Awaiting them together means the .Result
                // reads below never block, and a throw from either one surfaces here while both
                // models are still null.
                await Task.WhenAll(keyChainToUse, secretKeyChainToUse);

                encryptedValue = EncryptedItemValueManager.GetEncryptedValue(content, keyChainToUse.Result, userKeyChain);

                // The same content is encrypted a second time under a separate key pair and volume
                // key, and this copy is sealed to the secret key chain.
                encryptedSecret = EncryptedItemValueManager.GetEncryptedValue(content, secretKeyChainToUse.Result, userKeyChain);

                var item = await CreateBaseItem(encryptedValue, encryptedSecret, keyChainToUse.Result, itemId, itemType);
                
                await FillAdditionalItemFields(item, encryptedValue, encryptedSecret);

                return item;
            }
            finally
            {
                // Runs on both success and failure, after the modify services have finished with
                // the models.
                encryptedValue?.Dispose();
                encryptedSecret?.Dispose();
            }
        }

        private async Task<UnlockedKeyChain> GetCorrectKeyChain(ItemType itemType)
        {
            // Identity items are always keyed to the user's own identity key chain, never to a
            // folder.
            if (itemType == ItemType.IDENTITY)
                return GetUserIdentityKeyChain();
            
            var item = await _itemKeyService.GetRootFolder();

            // The new item goes into the root folder (its key's FolderId), so its key is sealed to the root
            // folder's own key chain: the parent key chain of an item in that folder.
            return item == null ? GetUserIdentityKeyChain() : await _keyChainRetriever.RetrieveParentItemKeyChain(new VaultSharableItem { ActiveItemKey = new VaultSharableItemKey { FolderId = item.Id } });
        }
        
        private async Task<UnlockedKeyChain> GetCorrectSecretKeyChain(ItemType itemType)
        {
            if (itemType == ItemType.IDENTITY)
                return GetUserIdentityKeyChain();
            
            var item = await _itemKeyService.GetRootFolder();

            // Mirrors GetCorrectKeyChain, but retrieves the secret key chain for the same
            // root-folder placement.
            return item == null ? GetUserIdentityKeyChain() : await _keyChainRetriever.RetrieveParentItemSecretKeyChain(new VaultSharableItem { ActiveItemKey = new VaultSharableItemKey { FolderId = item.Id } });
        }
        
        protected async Task<Result> SendCreateRequest(IEnumerable<VaultItem> items)
        {
            var result = await ApiClient.CreateVaultItems(items);

            // The failed result is logged and still returned, so CreateItem passes it on
            // unchanged.
            if (!result.Success)
                Logger.Error($"Failed to create item in API: {result.Error}");

            return result;
        }

        private async Task FillAdditionalItemFields(VaultItem item, EncryptedItemValueModel encryptedValue, EncryptedItemValueModel encryptedSecret)
        {
            await Task.WhenAll(_vaultItemModifyServices.Select(x => x.ModifyItemFields(item,encryptedValue, encryptedSecret)));
        }
    }
}
