/*
 * Re-encrypts an existing vault item with new content and sends it to the API. Update loads the
 * item, and CreateApiItemUpdateRequest unwraps the item's stored key pairs and volume keys through
 * the parent key chains, or through the identity chain for identity items. It then re-encrypts
 * through FillEncryptedValues, runs the modify services and copies the new value and its
 * signatures into an update request. Because the stored volume keys are reused, the item's
 * existing sealed volume keys still open the new ciphertext. SendUpdateRequest posts the request
 * with a timeout.
 */
using Melranex.SecureData;
using EvriLix.Api.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Keys.Contracts.VaultItems;
using EvriLix.Infrastructure.Models;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using Sodium;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using IKeyChainRetriever = EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainRetriever;

namespace EvriLix.Infrastructure.Keys
{
    [AppScope(Scope.Singleton, useCase: AppUsing.Infrastructure)]
    public class ItemUpdateService : ItemManagementServiceBase, IItemUpdateService
    {
        private readonly IEnumerable<IVaultItemModifyService> _vaultItemModifyServices;

        private readonly IKeyChainRetriever _keyChainRetriever;

        public ItemUpdateService(IEnumerable<IVaultItemModifyService> vaultItemModifyServices,
            IItemKeyService itemKeyService, IApiClient apiClient,
            IEncryptedItemValueManager encryptedItemValueManager, IKeyChainLockService keyChainLockService,
            IKeyChainRetriever keyChainRetriever,
            IMelranexLogger logger) : base(itemKeyService,
            apiClient, keyChainLockService, encryptedItemValueManager, logger)
        {
            _vaultItemModifyServices = vaultItemModifyServices;
            _keyChainRetriever = keyChainRetriever;
        }

        public async Task<Result> Update(object content, Guid itemId)
        {
            // Runs outside the try, so an exception here reaches the caller instead of becoming a
            // failed Result.
            var item = await ItemKeyService.GetApiItem(itemId);

            if (item is null) return Result.Fail("");

            try
            {
                var updateRequest = await CreateApiItemUpdateRequest(item, content);
                return await SendUpdateRequest(updateRequest);
            }
            catch (Exception e)
            {
                Logger.Error($"Item update error:", e);

                return Result.Fail(e);
            }
        }

        private async Task<VaultItemUpdateRequest> CreateApiItemUpdateRequest(VaultSharableItem item, object content)
        {
            EncryptedItemValueModel valueModel = null;
            EncryptedItemValueModel secretValueModel = null;

            try
            {
                var userKeyChain = GetUserIdentityKeyChain();

                // The value model is created and assigned before the secret key chain lookup, so
                // if that lookup throws, the finally block still disposes this model.
                valueModel = new EncryptedItemValueModel
                {
                    KeyChain = await GetCorrectKeyChain(item)
                };

                secretValueModel = new EncryptedItemValueModel
                {
                    KeyChain = await GetCorrectSecretKeyChain(item)
                };

                using (var secret = valueModel.KeyChain.GetSecretBytes())
                {
                    // Unwraps the stored item private key from the active key using the parent
                    // chain's secret. A null ActiveItemKey throws here and ends as a failed Result
                    // from Update.
                    var privateKey = MySodium.SealCurvedDecrypt(item.ActiveItemKey.EncryptedItemPrivateKey,
                        secret.Buffer, valueModel.KeyChain.PublicKey).Value;

                    valueModel.KeyPair = new KeyPair(item.PublicKey, privateKey);

                    // Reusing the stored volume key, rather than generating a new one, is what
                    // lets the item's existing EncryptedValueKey still open the re-encrypted
                    // value.
                    valueModel.VolumeKey = MySodium.SealCurvedDecrypt(item.EncryptedValueKey, privateKey, item.PublicKey)
                        .Value.SecureCopy();
                }

                using (var secret = secretValueModel.KeyChain.GetSecretBytes())
                {
                    // Same unwrap for the secret half, using the secret private key,
                    // SecretPublicKey and EncryptedSecretKey.
                    var privateKey = MySodium.SealCurvedDecrypt(item.ActiveItemKey.EncryptedSecretPrivateKey,
                        secret.Buffer, secretValueModel.KeyChain.PublicKey).Value;

                    secretValueModel.KeyPair = new KeyPair(item.SecretPublicKey, privateKey);

                    secretValueModel.VolumeKey = MySodium
                        .SealCurvedDecrypt(item.EncryptedSecretKey, privateKey, item.SecretPublicKey).Value
                        .SecureCopy();
                }

                // FillEncryptedValues also recomputes the sealed volume key and valueModel.Key.
                // GetUpdateItemRequest copies only the ciphertext and its two signatures from
                // valueModel.
                EncryptedItemValueManager.FillEncryptedValues(valueModel, content, userKeyChain);
                // The secret model is re-encrypted over string.Empty, not over the new content,
                // and only the modify services receive it.
                EncryptedItemValueManager.FillEncryptedValues(secretValueModel, string.Empty, userKeyChain);

                await Task.WhenAll(_vaultItemModifyServices.Select(x => x.ModifyItemFields(item, valueModel, secretValueModel)));

                return GetUpdateItemRequest(item, valueModel);
            }
            finally
            {
                valueModel?.Dispose();
                secretValueModel?.Dispose();
            }
        }

        private async Task<UnlockedKeyChain> GetCorrectKeyChain(VaultSharableItem item)
        {
            if (item.Type == ItemType.IDENTITY)
                return GetUserIdentityKeyChain();

            return await _keyChainRetriever.RetrieveParentItemKeyChain(item);
        }

        private async Task<UnlockedKeyChain> GetCorrectSecretKeyChain(VaultSharableItem item)
        {
            if (item.Type == ItemType.IDENTITY)
                return GetUserIdentityKeyChain();

            return await _keyChainRetriever.RetrieveParentItemSecretKeyChain(item);
        }

        private VaultItemUpdateRequest GetUpdateItemRequest(VaultSharableItem item, EncryptedItemValueModel valueModel)
        {
            // IdentityId is the current user's identity chain, even when the item was unwrapped
            // through a folder chain. ValueVersion and Version are carried over from the loaded
            // item rather than regenerated as they are on create. OrganizationKeyUuid is sent only
            // together with an organization-encrypted private key; otherwise it is null.
            return new VaultItemUpdateRequest
            {
                IdentityId = GetUserIdentityKeyChain().Guid,
                Id = item.Id,
                Value = valueModel.EncryptedValue.ToStringValue(),
                ValueSignature = valueModel.ValueSignature,
                EditorSignature = valueModel.EditorSignature,
                ValueVersion = item.ValueVersion,
                Version = item.Version,
                OrganizationKeyUuid = item.OrganizationEncryptedItemPrivateKey != null ? item.OrganizationKeyUuid : null,
                OrganizationEncryptedItemPrivateKey = item.OrganizationEncryptedItemPrivateKey,
                OrganizationEncryptedSecretPrivateKey = item.OrganizationEncryptedSecretPrivateKey,
                OrganizationItemSignature = item.OrganizationItemSignature,
                OrganizationSecretSignature =  item.OrganizationSecretSignature
            };
        }

        private async Task<Result> SendUpdateRequest(VaultItemUpdateRequest request)
        {
            // The token source cancels after Constants.TimeoutTime and is disposed once the API
            // call completes or fails.
            using (var cts = new CancellationTokenSource(Constants.TimeoutTime))
            {
                return await ApiClient.UpdateItems(new List<VaultItemUpdateRequest> { request }, cts.Token);
            }
        }
    }
}
