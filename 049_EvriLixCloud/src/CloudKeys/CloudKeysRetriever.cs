/*
 * Loads the user's cloud key pair as a JSON string and returns its private and public keys.
 * GetKeys asks GetDecryptedCloudKeys for the JSON. That method first tries the API's
 * "cloud_keys_v2" value, decrypted with the unlocked keychain. If that value can't be fetched, it
 * asks the healer for a legacy keychain, decrypts the keys with it and has the healer store them
 * again. Decrypted keys are also saved through the settings updater under "cloud_keys", and that
 * saved value is the fallback on most failures. A legacy-keychain decryption failure also
 * subscribes a one-shot handler that re-stores the saved keys after a successful legacy sync.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.Api.Contracts;
using EvriLix.Cloud.CloudKeys.Contracts;
using EvriLix.Cloud.CloudKeys.Exceptions;
using EvriLix.Cloud.NLSync.DataContracts;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.CloudKeys;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using EvriLix.Data.Models;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Interfaces;
using Melranex.SecureData;
using EvriLix.Data.Tray.Contracts.KeyChain;

namespace EvriLix.Cloud.CloudKeys
{
    public class CloudKeysRetriever : ICloudKeysRetriever
    {
        private readonly IMelranexLogger _logger;
        private readonly IApiClient _apiClient;
        private readonly ICloudKeysHealer _cloudKeysHealer;
        private readonly ISettingsUpdater _settingsUpdater;
        /// <summary>
        /// Lazy defers creating the cloud service until the event subscription or unsubscription
        /// reads Value, and neither happens on the normal path.
        /// </summary>
        private readonly Lazy<ICloudService> _lazyCloudService;
        private readonly IKeyChainLockService _keyChainLockService;

        public CloudKeysRetriever(
            IApiClient apiClient,
            ICloudKeysHealer cloudKeysHealer,
            ISettingsUpdater settingsUpdater,
            Lazy<ICloudService> lazyCloudService,
            IKeyChainLockService keyChainLockService, 
            IMelranexLogger logger)
        {
            _apiClient = apiClient;
            _cloudKeysHealer = cloudKeysHealer;
            _settingsUpdater = settingsUpdater;
            _lazyCloudService = lazyCloudService;
            _keyChainLockService = keyChainLockService;
            _logger = logger;
        }

        /// <summary>
        /// Succeeds only when the stored JSON has non-blank private_key and public_key fields.
        /// Otherwise it fails with the storage lookup's error code, and any exception is logged and
        /// wrapped in a failed result.
        /// </summary>
        public async Task<Result<NLCloudKeyGenerationResult>> GetKeys()
        {
            try
            {
                var cloudKeysStorageValue = await GetDecryptedCloudKeys();

                // The null-conditional chain covers a result with no value as well as a blank
                // string, so both reach the failure return below.
                if (!string.IsNullOrWhiteSpace(cloudKeysStorageValue?.Value?.Value))
                {
                    // Dynamic deserialization lets the two fields be read by name without a
                    // contract type; a missing field yields null and fails the next check.
                    var keysJson = JsonConvert.DeserializeObject<dynamic>(cloudKeysStorageValue.Value.Value);

                    if (!string.IsNullOrWhiteSpace(keysJson?.private_key?.ToString()) 
                        && !string.IsNullOrWhiteSpace(keysJson?.public_key?.ToString()))
                    {
                        var result = new NLCloudKeyGenerationResult
                        {
                            PrivateKey = keysJson.private_key,
                            PublicKey = keysJson.public_key
                        };

                        return Result.Ok(result);
                    }
                }

                return Result.Fail<NLCloudKeyGenerationResult>(
                    "Could not get keys from storage",
                    cloudKeysStorageValue.ErrorCode);
            }
            catch (Exception e)
            {
                _logger.Error("Could not get keys from storage ", e);

                return Result.Fail<NLCloudKeyGenerationResult>(e);
            }
        }

        /// <summary>
        /// Steps run in order: identity-encrypted keys, then healing from a legacy keychain, then
        /// the saved option item. Each successful decryption overwrites the saved "cloud_keys"
        /// value.
        /// </summary>
        private async Task<Result<StorageValue>> GetDecryptedCloudKeys()
        {
            try
            {
                var legacyCipheredCloudKeysResult = await GetLegacyKeysEncryptedWithIdentityKeyPair();
                byte[] decryptedLegacyKeys;
                if (legacyCipheredCloudKeysResult.Success)
                {
                    // DecryptCloudKeys throws on a failed decryption, so a corrupt value lands in
                    // the general catch and falls back to the option item.
                    decryptedLegacyKeys = DecryptCloudKeys(_keyChainLockService.GetUnlockedKeyChain(), legacyCipheredCloudKeysResult.Value);
                }
                else
                {
                    _logger.Info("Could not get legacy keys encrypted with identity. Starting healing process.");
                    var legacyKeyChainResult = await _cloudKeysHealer.RetrieveLegacyKeyChain();
                    if (!legacyKeyChainResult.Success)
                    {
                        _logger.Info("No legacy keychain found. Returning option item.");
                        // With neither identity-encrypted keys nor a legacy keychain, the saved
                        // value is the only remaining source.
                        return await GetCloudKeysFromOptionItem();
                    }
                    decryptedLegacyKeys = await _cloudKeysHealer.GetDecryptedLegacyCloudKeys(legacyKeyChainResult.Value);
                    // Re-storing the healed keys lets later calls take the first branch instead of
                    // healing again.
                    await _cloudKeysHealer.EncryptKeysWithIdentityKeyChainAndStore(decryptedLegacyKeys);
                }

                // The decrypted bytes are read as UTF-8 text, which GetKeys then parses as JSON.
                var result = new StorageValue
                {
                    Key = "cloud_keys",
                    Value = decryptedLegacyKeys.ToUTF8StringValue()
                };
                await _settingsUpdater.AddStorageValue(result.Key, result.Value, true);

                return Result.Ok(result);
            }
            catch (LegacyKeychainDecryptionException exception)
            {
                // The handler waits for the legacy locker sync, which may later let the saved keys
                // be re-stored.
                _lazyCloudService.Value.LegacyLockerSyncCompleted += OnLegacyLockerSyncCompleted;
                _logger.Error("Failed decrypting legacy keychain with current master password. Trying option item and watching sync.", exception);
            }
            catch (Exception exception)
            {
                _logger.Error("Failed getting legacy keys encrypted with identity keychain. Trying option item.", exception);
            }
            // Reached only after a caught exception; every successful path has already returned.
            return await GetCloudKeysFromOptionItem();
        }

        private async Task<Result<StorageValue>> GetLegacyKeysEncryptedWithIdentityKeyPair()
        {
            return await _apiClient
              .GetStorageValue("cloud_keys_v2", CancellationToken.None);
        }

        private byte[] DecryptCloudKeys(UnlockedKeyChain userKeyChain, StorageValue legacyCloudKeys)
        {
            // The using block disposes the secret-key wrapper once decryption has finished or
            // thrown.
            using (var secretKey = userKeyChain.GetSecretBytes())
            {
                // The stored value is Base64 text, decoded to the sealed ciphertext and opened
                // with the keychain's secret and public keys.
                var decyrptedLegacyKeysResult = MySodium.SealCurvedDecrypt(Convert.FromBase64String(legacyCloudKeys.Value), secretKey.Buffer, userKeyChain.PublicKey);
                if (!decyrptedLegacyKeysResult.Success)
                {
                    throw new Exception($"Failed to decrypt legacy cloud keys with identity: {decyrptedLegacyKeysResult.Error}");
                }

                return decyrptedLegacyKeysResult.Value;
            }
        }
        
        private async Task<Result<StorageValue>> GetCloudKeysFromOptionItem()
        {
            return await _settingsUpdater.GetStorageValue("cloud_keys");
        }

        /// <summary>
        /// As an async void event handler it has no caller to observe failures, so every exception
        /// is caught and logged here.
        /// </summary>
        private async void OnLegacyLockerSyncCompleted(object sender, bool syncSuccess)
        {
            try
            {
                // Unsubscribing first makes each subscription fire at most once, even if the steps
                // below throw.
                _lazyCloudService.Value.LegacyLockerSyncCompleted -= OnLegacyLockerSyncCompleted;

                if (!syncSuccess)
                {
                    _logger.Info("Sync not successful. No action on user keys taken.");
                    return;
                }

                var optionItemKeysResult = await GetCloudKeysFromOptionItem();
                // Either a failed lookup or a blank value counts as failure and ends in the log
                // below.
                if (!optionItemKeysResult.Success || string.IsNullOrWhiteSpace(optionItemKeysResult.Value.Value))
                {
                    throw new Exception($"Failed to get keys from the option item: {optionItemKeysResult.Error}");
                }

                var optionItemKeys = optionItemKeysResult.Value.Value;
                // The saved key string is handed to the same healer store method used after
                // healing.
                await _cloudKeysHealer.EncryptKeysWithIdentityKeyChainAndStore(optionItemKeys);
            }
            catch (Exception exception)
            {
                _logger.Error("Failed copying keys from option item to storage", exception);
            }
        }
    }
}
