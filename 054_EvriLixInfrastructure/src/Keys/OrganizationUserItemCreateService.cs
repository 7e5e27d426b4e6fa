/*
 * Places new items under the user's root folder and adds organization copies of their keys.
 * GenerateItem rebuilds key chains for the root folder by walking up its parent folders, falls
 * back to the current user's chain, then hands off to the base class. FillAdditionalItemFields
 * seals both item private keys to the organization's public keys when the user has an organization
 * key.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Api;
using EvriLix.Core.Crypto;
using EvriLix.Core.Extensions;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Contracts.Organization;
using EvriLix.Data.Enums;
using EvriLix.Data.Enums.Vault.Organization;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Infrastructure.Models;

namespace EvriLix.Infrastructure.Keys {
	public class OrganizationUserItemCreateService : ItemGenerationBaseService {
		public OrganizationUserItemCreateService(
			CurrentUser currentUser,
			IItemKeyService itemKeyService,
			ApiClient apiClient)
			: base(currentUser, itemKeyService, apiClient) {
		}

		protected override async Task<VaultItem> GenerateItem(
			object content,
			Guid itemId,
			UserKeyChain keyChain,
			UserKeyChain secretKeyChain,
			ItemType itemType = ItemType.Item,
			Guid? rootFolderId = null) {
			// Folders skip the lookup, and when no root folder exists the passed chains are kept.
			// A value chain found here also sets rootFolderId to that chain's IdentityId.
			if (itemType != ItemType.Folder
				&& await ItemKeyService.GetRootFolder() is { } rootFolder) {
				var itemKeyChain = await GetFolderItemKeyChain(rootFolder);
				if (itemKeyChain != null) {
					keyChain = itemKeyChain;
					rootFolderId = keyChain.IdentityId;
				}

				var itemSecretKeyChain = await GetFolderItemKeyChain(rootFolder, true);
				if (itemSecretKeyChain != null) {
					secretKeyChain = itemSecretKeyChain;
				}
			}

			// A null value chain becomes the current user's chain, and a null secret chain then
			// follows the value chain.
			keyChain ??= CurrentUserKeyChain;
			secretKeyChain ??= keyChain;

			if (itemId == Guid.Empty)
				itemId = Guid.NewGuid();

			return await base.GenerateItem(content, itemId, keyChain, secretKeyChain, itemType, rootFolderId);
		}

		protected override void FillAdditionalItemFields(VaultItem item, EncryptedItemValueModel encryptedValue, EncryptedItemValueModel encryptedSecret) {
			base.FillAdditionalItemFields(item, encryptedValue, encryptedSecret);

			if (CurrentUser.User.OrganizationKey == null) return;

			using (var keyChainSecret = encryptedValue.KeyChain.GetSecret()) {
				item.OrganizationKeyUuid = CurrentUser.User.OrganizationKey.Uuid;
				item.OrganizationEncryptedItemPrivateKey = MySodium.SealCurvedEncrypt(encryptedValue.KeyPair.PrivateKey, CurrentUser.User.OrganizationKey.ItemPublicKey).Value;
				// Both organization signatures use the item's value chain secret, which may belong
				// to a folder chain rather than the user's own chain.
				item.OrganizationItemSignature = MySodium.SignData(item.OrganizationEncryptedItemPrivateKey.ToBase64(), keyChainSecret.Buffer);
				item.OrganizationEncryptedSecretPrivateKey = MySodium.SealCurvedEncrypt(encryptedSecret.KeyPair.PrivateKey, CurrentUser.User.OrganizationKey.SecretPublicKey).Value;
				item.OrganizationSecretSignature = MySodium.SignData(item.OrganizationEncryptedSecretPrivateKey.ToBase64(), keyChainSecret.Buffer);
			}
		}

		/// <summary>
		/// Recursive: for folder R whose parent P has no FolderId, the call fetches P, builds P's
		/// chain from CurrentUserKeyChain's secret and P's public key, then builds R's chain from
		/// P's chain secret and R's public key. A null folder anywhere up the path returns null.
		/// </summary>
		private async Task<UserKeyChain> GetFolderItemKeyChain(VaultSharableItem folder, bool isSecretKeychain = false) {
			if (folder is null) {
				return null;
			}

			var keyChain = CurrentUserKeyChain;
			if (!folder.ItemKey.FolderId.IsEmpty()) {
				var parent = await ItemKeyService.GetVaultItem(folder.ItemKey.FolderId.Value);
				keyChain = await GetFolderItemKeyChain(parent, isSecretKeychain);

				if (keyChain == null) {
					return null;
				}
			}

			var keyChainItemPublicKey = isSecretKeychain
				? folder.SecretPublicKey
				: folder.PublicKey;

			var userKeyChain = new UserKeyChain(folder.Id, CurrentUserKeyChain.Guid, keyChainItemPublicKey, folder.DekInfo, folder.Version);
			using (var ck = keyChain.GetSecret()) {
				userKeyChain.SetSecret(ck.Buffer);
			}

			return userKeyChain;
		}
	}
}
