/*
 * Reads the sharing state of lockers: invitations waiting for the current user, whether an item's
 * active key is a user or group key, the shares on an item, and per-email validation results.
 * Invitations come from two places. Locker items with a pending, undeleted item key are decrypted
 * to obtain the locker name. Pending shares fetched from the API for receivers without keys carry
 * no locker name. Email validation hands one shared dictionary to every registered validator and
 * fails if any of them fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Vault;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;

namespace EvriLix.Share.Services
{
    public class LockerShareStatusService : ILockerShareStatusService
    {
        private readonly IMelranexLogger _logger;
        private readonly IItemKeyService _itemKeyService;
        private readonly ICurrentUser _currentUser;
        private readonly IShareApiClient _apiClient;
        private readonly ISharableItemDataConverter _sharableItemDataConverter;
        private readonly IEnumerable<IShareEmailValidator> _shareEmailValidators;

        public LockerShareStatusService(IItemKeyService itemKeyService, ICurrentUser currentUser, IShareApiClient apiClient, ISharableItemDataConverter sharableItemDataConverter, IEnumerable<IShareEmailValidator> shareEmailValidators, IMelranexLogger logger)
        {
            _itemKeyService = itemKeyService;
            _currentUser = currentUser;
            _apiClient = apiClient;
            _sharableItemDataConverter = sharableItemDataConverter;
            _shareEmailValidators = shareEmailValidators;
            _logger = logger;
        }

        public async Task<ShareNotificationData[]> GetShareInvitations()
        {
            var actions = new List<ShareNotificationData>();

            var vaultItems = await _itemKeyService.GetLockerItems();

            // Items without an item key, with a status other than Pending, or with a deletion time
            // are all left out.
            var pendingItemShares = vaultItems.Where(i => i.ItemKey != null && i.ItemKey.Status == ItemShareStatus.Pending && !i.ItemKey.DeletedAt.HasValue);

            foreach (var pendingItem in pendingItemShares)
            {
                var decryptionResult = await _itemKeyService.DecryptItem<ItemContainerKeys>(pendingItem);
                // Items whose decryption fails or returns null are skipped, so one unreadable item
                // does not stop the others from being listed.
                if (decryptionResult?.Success != true)
                {
                    continue;
                }
                
                actions.Add(new ShareNotificationData
                {
                    ItemId = pendingItem.Id,
                    LockerName = decryptionResult.Value.LockerName,
                    ShareReceiver = pendingItem.ItemKey.Email ?? _currentUser.User.Email,
                    Type = NotificationType.Invited,
                    SharerEmail = pendingItem.ItemKey.SharerEmail,
                    UpdatedAt = pendingItem.ItemKey.UpdatedAt,
                    ShareType = ShareType.User
                });
            }

            return actions.ToArray();
        }

        public async Task<ShareType> GetActiveItemKeyType(Guid itemId)
        {
            var item = await _itemKeyService.GetVaultItem(itemId);
            if (item is null || item.ActiveItemKey is null)
            {
                // Undefined covers both a missing item and an item with no active key.
                return ShareType.Undefined;
            }

            // A key with a folder belongs to a group rather than to a named recipient (a group's
            // key carries the group's id as its folder).
            return item.ActiveItemKey.FolderId.HasValue
                ? ShareType.Group
                : ShareType.User;
        }

        public async Task<ShareNotificationData[]> GetNewUserShareInvitations()
        {
            var actions = new List<ShareNotificationData>();

            // Asks only for pending shares addressed to the current user's id, without key
            // material.
            var pendingShareWithKeys = new VaultPendingSharesWithKeys
            {
                Type = ItemShareStatus.Pending,
                ReceiverUserId = _currentUser.User.Id,
                IncludeKeys = false
            };
            var getPendingSharesResult = await _apiClient.GetPendingShares(pendingShareWithKeys);
            // An API failure is logged and produces an empty list rather than an error for the
            // caller.
            if (!getPendingSharesResult.Success)
            {
                _logger.Error($"Failed getting pending shares from API: {getPendingSharesResult.Error}");
                return actions.ToArray();
            }

            // Deleted shares are skipped. Their creation time is used as UpdatedAt, and LockerName
            // stays empty because these entries are not decrypted.
            foreach (var pendingShare in getPendingSharesResult.Value.Where(ps => !ps.DeletedAt.HasValue))
            {
                actions.Add(new ShareNotificationData
                {
                    ItemId = pendingShare.ItemId,
                    LockerName = string.Empty,
                    ShareReceiver = _currentUser.User.Email,
                    Type = NotificationType.PendingNewUser,
                    SharerEmail = pendingShare.SharerEmail,
                    UpdatedAt = pendingShare.CreatedAt,
                    ShareType = ShareType.User
                });
            }

            return actions.ToArray();
        }

        public async Task<Result<SharableItemData[]>> GetSharesList(Guid itemId, string lockerName)
        {
            var item = await _itemKeyService.GetVaultItem(itemId);
            if (item is null)
            {
                // A missing item fails with the localized not-found text. Otherwise the converter
                // builds the whole share list from the item.
                return Result.Fail<SharableItemData[]>(Strings.LockerConfigNotFound);
            }

            return Result.Ok(_sharableItemDataConverter.Convert(item));
        }

        public async Task<Result<Dictionary<string, List<ShareValidation>>>> GetEmailsValidation(string[] emails)
        {
            try
            {
                // Keys compare case-insensitively, so two emails differing only in case make
                // ToDictionary throw; the catch below turns that, or a null array, into a failed
                // result.
                var validationMap = emails.ToDictionary(email => email, _ => new List<ShareValidation>(), StringComparer.InvariantCultureIgnoreCase);

                // All validators run concurrently and write into the same dictionary's lists. With
                // no validators, WhenAll yields an empty array and the map is returned with every
                // list empty.
                if ((await Task.WhenAll(_shareEmailValidators.Select(v => v.Validate(validationMap)))).Any(r => !r.Success))
                {
                    return Result.Fail<Dictionary<string, List<ShareValidation>>>(string.Empty);
                }

                return Result.Ok(validationMap);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to validate emails.", e);
                return Result.Fail<Dictionary<string, List<ShareValidation>>>(string.Empty);
            }
        }
    }
}
