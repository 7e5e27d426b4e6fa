/*
 * Creates many vault items in one API call from a list of ItemContainerKeys, running each entry
 * through the organization-aware GenerateItem.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Api;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;

namespace EvriLix.Infrastructure.Keys {
	public class ItemsListCreateService : OrganizationUserItemCreateService {
		public ItemsListCreateService(
			CurrentUser currentUser,
			IItemKeyService itemKeyService,
			ApiClient apiClient)
			: base(currentUser, itemKeyService, apiClient) {
		}

		public override async Task<Result> Create(
			object content,
			Guid itemId,
			UserKeyChain keyChain,
			ItemType itemType = ItemType.Item,
			Guid? rootFolderId = null) {
			// Any other content type fails at once, without touching the API.
			if (content is not IList<ItemContainerKeys> items) {
				return Result.Fail(Strings.IncorrectContentType);
			}

			try {
				var vaultItems = new List<VaultItem>();
				foreach (var item in items) {
					// Each entry's own Guid becomes its item id, and an empty Guid is replaced in
					// the overridden GenerateItem. The item type defaults to Item, so every entry
					// goes through the root folder lookup; one failing entry aborts the batch
					// before anything is sent.
					var vaultItem = await GenerateItem(item, item.Guid, keyChain, keyChain);
					vaultItems.Add(vaultItem);
				}

				return await CreateItems(vaultItems);
			}
			catch (Exception e) {
				return Result.Fail(e);
			}
		}
	}
}
