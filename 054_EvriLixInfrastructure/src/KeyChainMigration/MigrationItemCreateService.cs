/*
 * Reuses the base item-creation flow to build migration items under a keychain that the caller
 * supplies. Each public call stores that keychain in a field, and the overridden
 * GetUserIdentityKeyChain returns it, so the base-class code that asks for the identity keychain
 * during GenerateItem, CreateItem or SendCreateRequest gets the keychain from the most recent
 * call. Containers are generated together and then sent in one create request, while a single item
 * goes through the base CreateItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.KeyChainMigration.Contracts;
using EvriLix.Infrastructure.Keys;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Keys.Contracts.VaultItems;
using EvriLix.Logging.Interfaces;
using IKeyChainRetriever = EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainRetriever;

namespace EvriLix.Infrastructure.KeyChainMigration
{
    public class MigrationItemCreateService : ItemCreateService, IMigrationItemCreateService
    {
        public MigrationItemCreateService(
            IKeyChainRetriever keyChainRetriever,
            IItemKeyService itemKeyService,
            IApiClient apiClient,
            IKeyChainLockService keyChainLockService,
            IEnumerable<IVaultItemModifyService> vaultItemModifyServices,
            IEncryptedItemValueManager encryptedItemValueManager,
            IMelranexLogger logger)
            : base(
                keyChainRetriever,
                itemKeyService,
                apiClient,
                keyChainLockService,
                vaultItemModifyServices,
                encryptedItemValueManager,
                logger) { }

        /// <summary>
        /// Set at the start of every public call and never cleared, so it keeps the keychain of the
        /// latest call.
        /// </summary>
        private UnlockedKeyChain _userKeyChain = null;

        public async Task<Result> MigrateContainers(object content, UnlockedKeyChain keyChain)
        {
            // Arrays implement IList<T>, so an ItemContainerKeys[] passes this check. Any other
            // content fails with the IncorrectContentType message.
            if (content is not IList<ItemContainerKeys> containerKeys)
            {
                return Result.Fail(Strings.IncorrectContentType);
            }

            _userKeyChain = keyChain;

            try
            {
                // All container items are generated concurrently. If any of them throws, the catch
                // below turns the exception into a failed result, and no request is sent.
                VaultItem[] vaultItems = await Task.WhenAll(
                    containerKeys.Select(
                        key =>
                            GenerateItem(
                                key,
                                key.Guid,
                                ItemType.Container)));
                
                return await SendCreateRequest(vaultItems);
            }
            catch (Exception e)
            {
                return Result.Fail(e);
            }
        }

        public async Task<Result> MigrateItem(
            object content,
            Guid itemId,
            UnlockedKeyChain keyChain,
            ItemType itemType = ItemType.Container)
        {
            // Unlike MigrateContainers, there is no type check or catch here; content and
            // exceptions go straight to the base CreateItem.
            _userKeyChain = keyChain;

            return await CreateItem(content, itemId, itemType);
        }

        /// <summary>
        /// The base class calls this to get the identity keychain. It returns null until one of the
        /// public methods has run.
        /// </summary>
        protected override UnlockedKeyChain GetUserIdentityKeyChain()
        {
            return _userKeyChain;
        }
    }
}
