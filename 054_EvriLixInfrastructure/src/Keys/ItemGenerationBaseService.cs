/*
 * Builds encrypted vault items and posts them through the API client. Create calls GenerateItem,
 * which encrypts the content as the value and an empty string as the secret, each under its own
 * fresh signing key pair and volume key, then signs and wraps those keys into a VaultItem;
 * CreateItems sends the list and logs failures. Subclasses override GenerateItem to pick key
 * chains, and FillAdditionalItemFields to add fields while the key pairs are still alive. Signing
 * uses CurrentUserKeyChain, which starts as the session user's chain and can be swapped by
 * SetUserKeyChain before a call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.Api;
using EvriLix.Core.Crypto;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Models;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using Sodium;

namespace EvriLix.Infrastructure.Keys {
	public abstract class ItemGenerationBaseService : IItemCreationService {
		protected CurrentUser CurrentUser { get; }
		protected IItemKeyService ItemKeyService { get; }
		protected ApiClient ApiClient { get; }
		/// <summary>
		/// Mutable and shared by every later call on this instance; its secret makes every editor
		/// and sharer signature.
		/// </summary>
		protected UserKeyChain CurrentUserKeyChain { get; set; }

		protected IMelranexLogger Logger { get; } = MelranexLoggerInitializer.GetInstance();

		public ItemGenerationBaseService(CurrentUser currentUser, IItemKeyService itemKeyService, ApiClient apiClient) {
			CurrentUser = currentUser;
			ItemKeyService = itemKeyService;
			ApiClient = apiClient;
			CurrentUserKeyChain = CurrentUser.KeyChain;
		}

		protected virtual void FillAdditionalItemFields(VaultItem item, EncryptedItemValueModel encryptedValue, EncryptedItemValueModel encryptedSecret) { }

		public void SetUserKeyChain(UserKeyChain userKeyChain) {
			CurrentUserKeyChain = userKeyChain;
		}

		public virtual async Task<Result> Create(
			object content,
			Guid itemId,
			UserKeyChain keyChain,
			ItemType itemType = ItemType.Item,
			Guid? rootFolderId = null) {
			try {
				// The same chain is passed for value and secret, so both private keys are sealed
				// to one public key unless an override chooses other chains.
				var vaultItem = await GenerateItem(content, itemId, keyChain, keyChain, itemType, rootFolderId);

				return await CreateItems(new List<VaultItem> { vaultItem });
			}
			catch (Exception e) {
				// Failures come back as a failed Result rather than an exception, including errors
				// thrown during generation.
				return Result.Fail(e);
			}
		}

		protected async Task<Result> CreateItems(List<VaultItem> items) {
			var result = await ApiClient.CreateVaultItems(items);
			if (!result.Success) {
				Logger.Error(result.Error);
			}
			return result;
		}

		protected virtual async Task<VaultItem> GenerateItem(
			object content,
			Guid itemId,
			UserKeyChain keyChain,
			UserKeyChain secretKeyChain,
			ItemType itemType = ItemType.Item,
			Guid? rootFolder = null) {
			var encryptedValue = GetEncryptedValue(content, keyChain);
			// In this method the secret half always starts as the JSON of an empty string.
			var encryptedSecret = GetEncryptedValue(string.Empty, secretKeyChain);
			try {
				// Ties the secret to the value: the value item's private key signs the encrypted
				// secret text.
				byte[] valueSecretSignature = MySodium.SignData(encryptedSecret.EncryptedValue, encryptedValue.KeyPair.PrivateKey);

				var item = new VaultItem {
					Id = itemId,
					Value = encryptedValue.EncryptedValue.ToStringValue(),
					EncryptedValueKey = encryptedValue.EncryptedItemKey,
					Type = itemType,
					PublicKey = encryptedValue.KeyPair.PublicKey,
					ValueSignature = encryptedValue.ValueSignature,
					EditorSignature = encryptedValue.EditorSignature,
					Secret = encryptedSecret.EncryptedValue.ToStringValue(),
					EncryptedSecretKey = encryptedSecret.EncryptedItemKey,
					SecretPublicKey = encryptedSecret.KeyPair.PublicKey,
					SecretSignature = encryptedSecret.ValueSignature,
					SecretEditorSignature = encryptedSecret.EditorSignature,
					ValueSecretSignature = valueSecretSignature,
					DekInfo = keyChain.DekInfo,
					Version = keyChain.Version,
					ValueVersion = DateTime.Now.ToString("o"),
					SecretVersion = DateTime.Now.ToString("o"),
					NewItemKey = new VaultItemKey {
						IdentityKeyId = keyChain.Guid,
						EncryptedItemPrivateKey = encryptedValue.Key.EncryptedPrivateKey,
						ItemSignature = encryptedValue.Key.ItemSignature,
						SharerSignature = encryptedValue.Key.SharerSignature,
						EncryptedSecretPrivateKey = encryptedSecret.Key.EncryptedPrivateKey,
						SecretSignature = encryptedSecret.Key.ItemSignature,
						SecretSharerSignature = encryptedSecret.Key.SharerSignature,
						ItemSecretSignature = MySodium.SignData(encryptedSecret.Key.EncryptedPrivateKey.ToBase64(), encryptedValue.KeyPair.PrivateKey),
						DekInfo = keyChain.DekInfo,
						Version = keyChain.Version,
						FolderId = rootFolder
					}
				};

				// Runs before the finally block disposes both models, so overrides can still read
				// their key pairs and key chains.
				FillAdditionalItemFields(item, encryptedValue, encryptedSecret);
				return item;
			}
			finally {
				encryptedValue?.Dispose();
				encryptedSecret?.Dispose();
			}
		}

		private EncryptedItemValueModel GetEncryptedValue(object value, UserKeyChain keyChain) {
			var model = new EncryptedItemValueModel {
				KeyPair = MySodium.GenerateSigningKeyPair(),
				VolumeKey = MySodium.GenerateVolumeKey().SecureCopy(),
				KeyChain = keyChain
			};

			return FillEncryptedValues(model, value);
		}

		/// <summary>
		/// Serializes the value to JSON, encrypts its UTF-8 bytes with the model's volume key and
		/// keeps the result as base64; the volume key itself is then sealed to the item public key.
		/// </summary>
		protected EncryptedItemValueModel FillEncryptedValues(EncryptedItemValueModel model, object value) {
			using (var keyChainKey = CurrentUserKeyChain.GetSecret()) {
				var encryptedValue = MySodium.SecretEncrypt(
					Newtonsoft.Json.JsonConvert.SerializeObject(value).ToUTF8Bytes(),
					model.VolumeKey.Buffer).GetBytes().ToBase64();
				model.EncryptedValue = encryptedValue;
				model.ValueSignature = MySodium.SignData(encryptedValue, model.KeyPair.PrivateKey);
				// The editor signature uses CurrentUserKeyChain, not model.KeyChain, so it marks
				// the signer rather than the chain the key is sealed to.
				model.EditorSignature = MySodium.SignData(encryptedValue, keyChainKey.Buffer);
				model.EncryptedItemKey = MySodium.SealCurvedEncrypt(model.VolumeKey.Buffer, model.KeyPair.PublicKey).Value;
			}

			model.Key = GetValueKey(model.KeyChain, model.KeyPair);

			return model;
		}

		/// <summary>
		/// Seals the item private key to the target chain's public key, then signs that ciphertext
		/// twice: once with the item key itself and once with CurrentUserKeyChain's secret as the
		/// sharer.
		/// </summary>
		protected EncryptedItemKeyModel GetValueKey(UserKeyChain keyChain, KeyPair keyPair) {
			using (var keyChainKey = CurrentUserKeyChain.GetSecret()) {
				var encryptedPrivateKey = MySodium.SealCurvedEncrypt(keyPair.PrivateKey, keyChain.PublicKey).Value;
				var itemSignature = MySodium.SignData(encryptedPrivateKey.ToBase64(), keyPair.PrivateKey);
				var sharerSignature = MySodium.SignData(encryptedPrivateKey.ToBase64(), keyChainKey.Buffer);

				return new EncryptedItemKeyModel {
					EncryptedPrivateKey = encryptedPrivateKey,
					ItemSignature = itemSignature,
					SharerSignature = sharerSignature
				};
			}
		}
	}
}
