/*
 * Moves a user's cloud keys from a legacy keychain to the current identity keychain. A caller
 * first gets the legacy keychain from RetrieveLegacyKeyChain and passes it to
 * GetDecryptedLegacyCloudKeys. That method unlocks the keychain and opens the sealed "cloud_keys"
 * storage value. The caller then hands the plain bytes to EncryptKeysWithIdentityKeyChainAndStore,
 * which seals them to the public key held by the keychain manager and writes them under
 * "cloud_keys_v2". The first step reports problems through a Result, while the later steps throw
 * exceptions.
 */
using Melranex.SecureData;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using EvriLix.Api.Contracts;
using EvriLix.Cloud.CloudKeys.Exceptions;
using EvriLix.Core.Contracts.CloudKeys;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Models;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Contracts;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.CloudKeys
{
	public class CloudKeysHealer : ICloudKeysHealer
	{
		private readonly IMelranexLogger _logger;
		private readonly IApiUserKeyService _apiUserKeyService;
		private readonly IApiClient _apiClient;
		private readonly IKeyChainManager _keyChainManager;
		private readonly IKeyChainLockService _keyChainLockService;

		public CloudKeysHealer(IApiUserKeyService apiUserKeyService, IApiClient apiClient, IKeyChainManager keyChainManager, IKeyChainLockService keyChainLockService, IMelranexLogger logger)
		{
			_apiUserKeyService = apiUserKeyService;
			_apiClient = apiClient;
			_keyChainManager = keyChainManager;
			_keyChainLockService = keyChainLockService;
			_logger = logger;
		}

		public async Task<Result<UserKeyChain>> RetrieveLegacyKeyChain()
		{
			// The token cancels the request after Constants.ShortTimeoutTime, and the source is
			// disposed when the method returns.
			using var cts = new CancellationTokenSource(Constants.ShortTimeoutTime);
			var oldKeyChain = await _apiUserKeyService.GetLegacyUserKeychains(cts.Token);
			// A call that succeeded but returned no keychain becomes a failure, so Success can be
			// read as "a keychain is present". A failed call is returned unchanged.
			if (oldKeyChain.Success && oldKeyChain.Value == null)
			{
				return Result.Fail<UserKeyChain>("Could not retrieve old keychain", oldKeyChain.Value);
			}

			return oldKeyChain;
		}

		public async Task<byte[]> GetDecryptedLegacyCloudKeys(UserKeyChain legacyKeyChain)
		{
			// Unlocking runs before the storage request, so a keychain that cannot be unlocked
			// fails without a network call.
			var decryptedLegacyKeyChain = DecryptKeyChainAndSetSecret(legacyKeyChain);
			var legacyCloudKeys = await GetLegacyCloudKeys();

			return DecryptLegacyCloudKeys(decryptedLegacyKeyChain, legacyCloudKeys);
		}

		public async Task EncryptKeysWithIdentityKeyChainAndStore(byte[] decryptedCloudKeyBytes)
		{
			// Requires the keychain manager to already hold the current keychain, because its
			// public key is read here.
			var encryptedCloudKeys = ReEncryptLegacyKeysWithIdentityKeyPair(decryptedCloudKeyBytes);
			await AddToStorage(encryptedCloudKeys);
		}

		public async Task EncryptKeysWithIdentityKeyChainAndStore(string decryptedCloudKeyString)
		{
			var decryptedCloudKeyBytes = decryptedCloudKeyString.ToBytes();
			await EncryptKeysWithIdentityKeyChainAndStore(decryptedCloudKeyBytes);
		}

		private UnlockedKeyChain DecryptKeyChainAndSetSecret(UserKeyChain oldKeyChain)
		{
			try
			{
				// A CryptographicException from unlocking is rethrown as
				// LegacyKeychainDecryptionException, which sets a bad legacy keychain apart from
				// the generic exceptions thrown later in this class.
				return _keyChainLockService.UnlockKeyChain(oldKeyChain);
			}
			catch (CryptographicException ex)
			{
				throw new LegacyKeychainDecryptionException("Could not decrypt legacy keychain with master password", ex);
			}
		}

		private async Task<StorageValue> GetLegacyCloudKeys()
		{
			var legacyCloudKeys = await _apiClient.GetStorageValue("cloud_keys");
			if (!legacyCloudKeys.Success)
			{
				throw new Exception($"Could not get legacy cloud keys: {legacyCloudKeys.Error}");
			}

			return legacyCloudKeys.Value;
		}

		private byte[] DecryptLegacyCloudKeys(UnlockedKeyChain decryptedLegacyKeyChain, StorageValue legacyCloudKeys)
		{
			// The secret-bytes holder is disposed when the method returns, after decryption has
			// used it.
			using var legacyUserKeyChainData = decryptedLegacyKeyChain.GetSecretBytes();
			// The stored value is Base64 text that is decoded here, then opened with the legacy
			// keychain's secret and public key.
			var decryptedLegacyCloudKeys = MySodium.SealDecrypt(Convert.FromBase64String(legacyCloudKeys.Value),
				legacyUserKeyChainData.Buffer,
				decryptedLegacyKeyChain.PublicKey);

			if (!decryptedLegacyCloudKeys.Success)
			{
				throw new Exception($"Failed to decrypt legacy cloud keys with old keychain: {decryptedLegacyCloudKeys.Error}");
			}

			return decryptedLegacyCloudKeys.Value;
		}

		private byte[] ReEncryptLegacyKeysWithIdentityKeyPair(byte[] decryptedLegacyCloudKeys)
		{
			var encryptedCloudKeys = MySodium.SealCurvedEncrypt(decryptedLegacyCloudKeys, _keyChainManager.KeyChain.PublicKey);
			if (!encryptedCloudKeys.Success)
			{
				throw new Exception($"Failed to encrypt cloud keys with current keypair: {encryptedCloudKeys.Error}");
			}

			return encryptedCloudKeys.Value;
		}

		private async Task AddToStorage(byte[] encryptedCloudKeys)
		{
			// The keys are stored as Base64 under a separate key, and this class leaves the legacy
			// "cloud_keys" value as it was. No cancellation token limits this call.
			var addStorage = await _apiClient.AddStorageValue("cloud_keys_v2", Convert.ToBase64String(encryptedCloudKeys), CancellationToken.None);
			if (!addStorage.Success)
			{
				throw new Exception($"Failed to add re-encrypted keys to cloud storage: {addStorage.Error}");
			}

			_logger.Info("Cloud keys with identity added to storage.");
		}
	}
}
