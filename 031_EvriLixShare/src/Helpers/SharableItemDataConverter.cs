/*
 * Builds the list of share entries for a vault item: its own key, each live key addressed to a
 * user e-mail or group title, and each live pending invite, each mapped to a SharableItemData. The
 * Guid overload loads the item through the item key service and returns an empty array when
 * nothing is found. The other overload does the mapping. Keys and pending shares carrying a
 * DeletedAt value are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Keys;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Helpers
{
    public class SharableItemDataConverter : ISharableItemDataConverter
    {
        private readonly IItemKeyService _itemKeyService;

        public SharableItemDataConverter(IItemKeyService itemKeyService)
        {
            _itemKeyService = itemKeyService;
        }

        public async Task<SharableItemData[]> Convert(Guid itemId)
        {
            var vaultItem = await _itemKeyService.GetApiItem(itemId);

            if (vaultItem == null)
            {
                return Array.Empty<SharableItemData>();
            }

            return Convert(vaultItem);
        }

        public SharableItemData[] Convert(VaultSharableItem vaultItem)
        {
            // A set, so entries that compare equal under SharableItemData's equality appear once;
            // the returned array's order is the set's enumeration order.
            var itemShareResponses = new HashSet<SharableItemData>();

            // The item's own key is added without the e-mail or group title check that the other
            // keys get.
            if (vaultItem.ItemKey != null)
            {
                itemShareResponses.Add(ConvertFromKey(vaultItem.ItemKey, vaultItem.Id));
            }

            foreach (var key in vaultItem.Keys.Where(x => !x.DeletedAt.HasValue))
            {
                // Keys with neither an e-mail nor a group title are dropped, since they would
                // produce an entry with no receiver to show.
                if (key.Email != null || key.GroupTitle != null)
                {
                    itemShareResponses.Add(ConvertFromKey(key, vaultItem.Id));
                }
            }

            foreach (var pendingShare in vaultItem.PendingShares.Where(ps => !ps.DeletedAt.HasValue))
            {
                itemShareResponses.Add(ConvertFromPendingShare(pendingShare, vaultItem.Id));
            }

            return itemShareResponses.ToArray();
        }

        /// <summary>
        /// A key without a folder marks a user share that carries its own status; a key with one
        /// belongs to the group of that folder and is always shown as Accepted.
        /// </summary>
        private SharableItemData ConvertFromKey(VaultSharableItemKey key, Guid itemId)
        {
            // FolderId falls back to Guid.Empty for user shares, so callers see Guid.Empty rather
            // than null when there is no folder.
            var sharableItemData = new SharableItemData
            {
                IdentityKeyId = key.IdentityKeyId,
                ItemId = itemId,
                FolderId = key.FolderId ?? Guid.Empty,
                Acls = key.ItemAcls
            };

            if (!key.FolderId.HasValue)
            {
                sharableItemData.Type = ShareType.User;
                sharableItemData.ShareReceiver = key.Email;
                sharableItemData.Status = key.Status;
            }
            else
            {
                sharableItemData.Type = ShareType.Group;
                sharableItemData.ShareReceiver = key.GroupTitle;
                sharableItemData.Status = ItemShareStatus.Accepted;
            }

            return sharableItemData;
        }

        /// <summary>
        /// Pending shares have no key yet, so they are always reported as Pending, with the invite
        /// e-mail as receiver.
        /// </summary>
        private SharableItemData ConvertFromPendingShare(VaultPendingShare responseKey, Guid itemId)
        {
            // FolderId is not set here, so it keeps the property's default value.
            return new SharableItemData
            {
                IdentityKeyId = responseKey.IdentityKeyId,
                ItemId = itemId,
                ShareReceiver = responseKey.Email,
                Status = ItemShareStatus.Pending,
                Type = ShareType.NonExistingUser,
                Acls = responseKey.Acls
            };
        }
    }
}
