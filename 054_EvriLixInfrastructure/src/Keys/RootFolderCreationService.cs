/*
 * Extends organization item creation by giving each item an OrganizationKey entry whose value and
 * secret private keys are sealed to the organization's user-permissions item. The chains for that
 * item come from GetOrganizationKeyChain, and the sealing and signing reuse GetValueKey from the
 * base class.
 */
using System;
using System.Linq;
using EvriLix.Api;
using EvriLix.Core.Crypto;
using EvriLix.Core.Extensions;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Enums.Vault.Organization;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Infrastructure.Models;

namespace EvriLix.Infrastructure.Keys {
	public class RootFolderCreationService : OrganizationUserItemCreateService {
		public RootFolderCreationService(
			CurrentUser currentUser,
			IItemKeyService itemKeyService,
			ApiClient apiClient)
			: base(currentUser, itemKeyService, apiClient) {
		}

		protected override void FillAdditionalItemFields(VaultItem item, EncryptedItemValueModel encryptedValue, EncryptedItemValueModel encryptedSecret) {
			base.FillAdditionalItemFields(item, encryptedValue, encryptedSecret);

			var organizationUserItemKeyChain = GetOrganizationKeyChain();
			var organizationUserItemKeyChainSecret = GetOrganizationKeyChain(true);
			// The value key pair goes to the PublicKey chain and the secret key pair to the
			// SecretPublicKey chain; both sharer signatures use CurrentUserKeyChain.
			var valueKeyModel = GetValueKey(organizationUserItemKeyChain, encryptedValue.KeyPair);
			var secretKeyModel = GetValueKey(organizationUserItemKeyChainSecret, encryptedSecret.KeyPair);

			var itemSecretSignature = MySodium.SignData(secretKeyModel.EncryptedPrivateKey.ToBase64(), encryptedValue.KeyPair.PrivateKey);

			item.OrganizationKey = new VaultItemKey {
				IdentityKeyId = Guid.Empty,
				EncryptedItemPrivateKey = valueKeyModel.EncryptedPrivateKey,
				ItemSignature = valueKeyModel.ItemSignature,
				SharerSignature = valueKeyModel.SharerSignature,
				EncryptedSecretPrivateKey = secretKeyModel.EncryptedPrivateKey,
				SecretSignature = secretKeyModel.ItemSignature,
				SecretSharerSignature = secretKeyModel.SharerSignature,
				ItemSecretSignature = itemSecretSignature,
				DekInfo = encryptedValue.KeyChain.DekInfo,
				Version = encryptedValue.KeyChain.Version,
				FolderId = organizationUserItemKeyChain.IdentityId,
			};
		}

		private UserKeyChain GetOrganizationKeyChain(bool isSecretKeyChain = false) {
			// Takes the first organization item of type UserItemPermissions; a missing user,
			// organization key, item list or match returns null.
			var userItem = CurrentUser.User?.OrganizationKey?.Items?.FirstOrDefault(item => item.ItemType == OrganizationItemTypeEnum.UserItemPermissions);
			if (userItem == null) {
				return null;
			}
			var keyChainItemPublicKey = isSecretKeyChain ? userItem.SecretPublicKey : userItem.PublicKey;
			// DekInfo and Version come from the session user's chain while the secret comes from
			// CurrentUserKeyChain, and the two may differ after SetUserKeyChain.
			var userKeyChain = new UserKeyChain(userItem.ItemId, CurrentUser.User.OrganizationKey.OrganizationUuid, keyChainItemPublicKey, CurrentUser.KeyChain.DekInfo, CurrentUser.KeyChain.Version);
			using (var ck = CurrentUserKeyChain.GetSecret()) {
				userKeyChain.SetSecret(ck.Buffer);
			}

			return userKeyChain;
		}
	}
}
