/*
 * Manages the keys and local config of encrypted lockers (containers), using the vault item
 * service, the local config storage and the current user's settings. Create makes fresh container
 * keys, stores them as a vault item under the locker GUID, writes a minimal local Config and
 * records a Recent. Restore and Open rebuild that Config and a Recent from the vault item, whether
 * or not a config file is present. Share encrypts the container keys for a receiver and sends them
 * through the API client. The migration helpers recover container keys and GUIDs with an older
 * user key chain.
 */
using Melranex.Communication.Ipc.Data;
using EvriLix.Api;
using EvriLix.Api.Contracts.Container;
using EvriLix.Core.Crypto;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Json;
using EvriLix.Core.Keys;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Infrastructure.CrashReporting;
using EvriLix.Infrastructure.CrashReporting.Interfaces;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.SharedLib;
using EvriLix.SystemBase.Utils;
using Sodium;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Config
{
    using Config = EvriLix.Data.Config.Config;

    [AppScope(Scope.Service, false, AppUsing.NotSet)]
    public class ConfigurationManager
    {
        private readonly IBugsnagCrashReporter _reporter = BugsnagInitializer.GetInstance();
        /// <summary>
        /// Used only by UpdateLocalCryptoVersion, which logs read and write failures instead of
        /// returning them.
        /// </summary>
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        /// <summary>
        /// Reads and writes the per-locker Config stored at a locker's encrypted path.
        /// </summary>
        private readonly ILocalConfigurationStorage _configurationStorage;
        /// <summary>
        /// Supplies the user id and cloud URI, the key chain whose secret encrypts shared keys, and
        /// the Settings that hold the Recent list updated by most public methods.
        /// </summary>
        private readonly CurrentUser _currentUser;
        private readonly ApiClient _client;
        /// <summary>
        /// Vault store for ItemContainerKeys, addressed by the locker GUID.
        /// </summary>
        private readonly IItemKeyService _itemService;

        public ConfigurationManager(
            ILocalConfigurationStorage configurationStorage,
            ApiClient apiClient,
            CurrentUser currentUser,
            IItemKeyService itemService)
        {
            _configurationStorage = configurationStorage;
            _client = apiClient;
            _currentUser = currentUser;
            _itemService = itemService;
        }

        /// <summary>
        /// Creates <see cref="ContainerAccess"/> for locker path
        /// </summary>
        /// <param name="lockerPath">Locker path with name only (not in encrypted container) created by user</param>
        /// <param name="encryptedPath">Encrypted container path to save in</param>
        public async Task<ContainerAccess> Create(string lockerPath, string encryptedPath)
        {
            // The second-to-last path segment is the parent folder. If it parses as a GUID it
            // becomes the locker id, so a path like "...\<guid>\Docs" keeps that id. The path
            // needs at least two segments, or the index is -1 and the array access throws.
            var folders = lockerPath.Split('\\');

            if (!Guid.TryParse(folders[folders.Length - 2], out Guid guid))
            {
                guid = Guid.NewGuid();
            }

            // The mapping id is used only in the Recent; it is not stored in the vault item or the
            // Config.
            Guid mappingId = Guid.NewGuid();

            // Only the two private keys and the volume key go into ContainerKeys; the public
            // halves are not kept.
            KeyPair encryptionKeyPair = MySodium.GeneratePublicKeyPair();
            KeyPair signingKeyPair = MySodium.GenerateSigningKeyPair();
            byte[] volumeKey = MySodium.GenerateVolumeKey();

            ContainerKeys keys = new ContainerKeys(encryptionKeyPair.PrivateKey, signingKeyPair.PrivateKey, volumeKey);
            string unextendedFileName = LockerContainerPath.GetUnextendedName(lockerPath);
            string cloudUri = string.Empty;

            // A locker counts as a cloud locker when its path starts with the default cloud locker
            // path joined with the user id, compared case-insensitively. Only then is the user's
            // cloud URI stored in the vault item; otherwise it stays empty.
            if (lockerPath.StartsWith(IO.PathCombine(Constants.DefaultCloudLockerPath, _currentUser.User.Id.ToString()), StringComparison.InvariantCultureIgnoreCase))
            {
                cloudUri = _currentUser.User.CloudUri;
            }

            // The "3.0.0" config version and crypto config version 1 match the major version 3 and
            // crypto version 1 written into the Config below.
            var itemContainerKeys = new ItemContainerKeys(unextendedFileName, guid, keys, "3.0.0", 1, cloudUri);

            // The vault item is created before anything is written locally, so a failed creation
            // leaves no config file or Recent behind.
            Result vaultResult = await _itemService.CreateItem(itemContainerKeys, _currentUser.KeyChain, guid, ItemType.LockerKey);

            if (vaultResult.Success)
            {
                // The keys and share list live in the vault item, so the local Config carries only
                // the GUID and versions, with null keys and users.
                Config config = new Config(guid, null, null, 3, 1, null);
                _configurationStorage.Write(encryptedPath, config);

                // The creator's Recent is marked Owner, and the settings are saved immediately.
                var recent = new Recent(guid, mappingId, lockerPath, DateTime.UtcNow, string.Empty, _currentUser.User.Id, 3, _currentUser.User.CloudUri, AclEnum.Owner, isNotAccessible: false, isShared: false);
                _currentUser.Settings.AddToRecents(recent, isOpenLocker: false, saveSettings: true);

                return new ContainerAccess(keys, recent, config);
            }

            // A vault failure surfaces as a plain Exception carrying the vault error text.
            throw new Exception(vaultResult.Error);
        }

        /// <summary>
        /// Restores <see cref="ContainerAccess"/> for container
        /// </summary>
        /// <param name="recent">Recent item</param>
        public async Task<ContainerAccess> Restore(Recent recent)
        {
            // Loads the decrypted container keys for the locker GUID; any unsuccessful result
            // throws with the vault error.
            Result<ItemContainerKeys> item = await _itemService.GetItem<ItemContainerKeys>(recent.LockerId);

            if (item?.Success != true)
            {
                throw new Exception(item.Error);
            }

            return await Restore(recent, item.Value);
        }

        /// <summary>
        /// Restores <see cref="ContainerAccess"/> for container
        /// </summary>
        /// <param name="recent">Recent item</param>
        /// <param name="item">Item keys with decrypted data from vault</param>
        public async Task<ContainerAccess> Restore(Recent recent, ItemContainerKeys item)
        {
            // Rebuilds the Config from the vault item's version. The crypto config version is
            // written as 1 here, whereas Open takes it from the item.
            Config config = new Config(recent.LockerId, null, null, item.ConfigVersion.ToVersionMajor(), 1, null);
            // The config file location is derived as the "encrypted" folder under the locker path.
            _configurationStorage.Write(IO.PathCombine(recent.Path, "encrypted"), config);

            // The rebuilt Recent has an empty mapping id and NotSet permission.
            Recent newRecent = new Recent(recent.LockerId, Guid.Empty, recent.Path, DateTime.UtcNow, string.Empty, _currentUser.User.Id, item.ConfigVersion.ToVersionMajor(), _currentUser.User.CloudUri, AclEnum.NotSet, isNotAccessible: false, isShared: false);
            // The settings entry is replaced only when the stored Recent has no mapping id.
            // Otherwise the settings are left as they are, but the rebuilt Recent is still
            // returned.
            if (recent.MappingId == Guid.Empty)
            {
                _currentUser.Settings.RemoveRecent(recent, true, false);
                _currentUser.Settings.AddToRecents(newRecent, isOpenLocker: false, saveSettings: true);
            }

            return new ContainerAccess(item.Keys, newRecent, config);
        }

        /// <summary>
        /// ShareInfo and ContainerUserConfig are sealed to a public key without a sender identity.
        /// ContainerKeys use authenticated public-key encryption with the current user's secret,
        /// giving a nonce and ciphertext. The matching decrypt must use the same contract resolver
        /// as each serializer here.
        /// </summary>
        private byte[] Encrypt(ShareInfo blob, byte[] containerEncryptionPublicKey) => MySodium.SealEncrypt(Serialize(blob, new BaseContractResolver()), containerEncryptionPublicKey);
        private EncryptedData Encrypt(ContainerKeys blob, byte[] publicReceiverKey) => MySodium.PublicEncrypt(Serialize(blob, new ContainerKeysResolver()), _currentUser.KeyChain.GetSecret().Buffer, publicReceiverKey);
        private byte[] Encrypt(ContainerUserConfig blob, byte[] publicReceiverKey) => MySodium.SealEncrypt(Serialize(blob, new ContainerUserConfigResolver()), publicReceiverKey);

        /// <summary>
        /// Opens container config and decrypts it
        /// </summary>
        /// <param name="containerPath">Container unencrypted path</param>
        /// <param name="encryptedPath">Container encrypted path</param>
        /// <returns>Container Access</returns>
        public async Task<ContainerAccessResult> Open(string containerPath, string encryptedPath, Recent? recent)
        {
            // A missing or unreadable local config is reported as a loading error; nothing is
            // fetched from the vault in that case.
            Result<Config> configResult = _configurationStorage.Read(encryptedPath);

            if (!configResult.Success)
            {
                return new ContainerAccessResult(ContainerAccessFailReason.EncryptedFileLoadingError);
            }

            Config configReadFromFile = configResult.Value;

            VaultSharableItem item = await _itemService.GetVaultItem(configReadFromFile.GUID);
            Result<ItemContainerKeys> decryptedItemContainerKeys = await _itemService.DecryptItem<ItemContainerKeys>(item);
            // Access is refused when the vault item is missing, its share is still pending for
            // this user, or its keys fail to decrypt.
            if (item == null || item.ItemKey.Status == ItemShareStatusEnum.Pending || !decryptedItemContainerKeys.Success)
            {
                return new ContainerAccessResult(ContainerAccessFailReason.NoPermissionToOpenLocker);
            }

            // Only the GUID comes from the file; the versions come from the decrypted vault item.
            Config config = new Config(configReadFromFile.GUID, null, null, decryptedItemContainerKeys.Value.ConfigVersion.ToVersionMajor(), decryptedItemContainerKeys.Value.CryptoConfigVersion, null);

            // When no Recent is passed, the settings are searched by container path.
            if (recent == null)
            {
                recent = _currentUser.Settings.GetRecent(containerPath);
            }

            // The mapping id becomes the key chain's identity id and the unit URL the item's shard
            // URL. Name, permission, flags and sync state are carried over from the previous
            // Recent, or defaulted when there is none.
            var newRecent = new Recent(configReadFromFile.GUID,
                this._currentUser.KeyChain.IdentityId,
                containerPath,
                DateTime.UtcNow,
                recent?.NewName ?? string.Empty,
                _currentUser.User.Id,
                decryptedItemContainerKeys.Value.ConfigVersion.ToVersionMajor(),
                decryptedItemContainerKeys.Value.ShardUrl,
                recent?.Permission ?? AclEnum.NotSet,
                recent?.IsNotAccessible ?? false,
                recent?.IsShared ?? false)
            {
                SyncStatus = recent?.SyncStatus ?? LockerStatusEnum.Synced,
                SyncErrorFiles = recent?.SyncErrorFiles ?? new List<Data.Models.Cloud.SimplifiedNLCloudFile>(),
            };

            // Copies the new values into the existing Recent object, so a Recent held in the
            // settings is updated in place. When there was none, the new Recent is only returned.
            recent?.Update(newRecent);


            return new ContainerAccessResult(new ContainerAccess(decryptedItemContainerKeys.Value.Keys, newRecent, config));
        }

        /// <summary>
        /// Decrypts sealed container user config
        /// </summary>
        /// <param name="encryptedBlob">Sealed container user config to decrypt</param>
        /// <param name="receiverPublicKey">Receiver public key</param>
        /// <param name="receiverSecretKey">Receiver secret key to decrypt with</param>
        /// <returns>Container user config</returns>
        private Result<ContainerUserConfig> Decrypt(byte[] encryptedBlob, byte[] receiverPublicKey, byte[] receiverSecretKey, Newtonsoft.Json.Serialization.IContractResolver resolver)
        {
            // Sealed-box decryption with the receiver's key pair. Decryption failures come back as
            // a failed Result, but deserialization exceptions propagate to the caller.
            Result<byte[]> decrypted = MySodium.SealDecrypt(encryptedBlob, receiverSecretKey, receiverPublicKey);
            return decrypted.Success
                ? Result.Ok(Deserialize<ContainerUserConfig>(decrypted.Value, resolver))
                : Result.Fail<ContainerUserConfig>(decrypted.Error);
        }

        /// <summary>
        /// Decrypts container keys
        /// </summary>
        /// <param name="config">Config with encrypted keys</param>
        /// <param name="receiverSecretKey">Receiver secret key to decrypt keys</param>
        /// <param name="senderPublicKey">Sender public key</param>
        private Result<ContainerKeys> Decrypt(ContainerUserConfig config, byte[] receiverSecretKey, byte[] senderPublicKey)
        {
            // The nonce and ciphertext come from the user config, and the sender's public key
            // authenticates them. The plaintext is read in the legacy key layout and converted to
            // ContainerKeys.
            Result<byte[]> decrypted = MySodium.PublicDecrypt(new EncryptedData(config.Nonce, config.Blob), receiverSecretKey, senderPublicKey);
            return decrypted.Success
                ? Result.Ok(Deserialize<LegacyContainersKeys>(decrypted.Value, new ContainerKeysResolver()).ToContainerKeys())
                : Result.Fail<ContainerKeys>(decrypted.Error);
        }

        /// <summary>
        /// Sealed-decrypts a share list with the container's encryption key pair and deserializes
        /// it with the given resolver.
        /// </summary>
        private Result<ShareInfo> DecryptShares(byte[] config, byte[] encryptionSecretKey, byte[] encryptionPublicKey, Newtonsoft.Json.Serialization.IContractResolver contractResolver)
        {
            Result<byte[]> decrypted = MySodium.SealDecrypt(config, encryptionSecretKey, encryptionPublicKey);
            return decrypted.Success
                ? Result.Ok(Deserialize<ShareInfo>(decrypted.Value, contractResolver))
                : Result.Fail<ShareInfo>(decrypted.Error);
        }

        /// <summary>
        /// Recovers a locker's keys with an old key chain. It fetches the remote container config
        /// and opens the sealed user config with the old keys. It then decrypts the container keys
        /// with the sender public key stored inside that config and wraps them as a vault item.
        /// </summary>
        public async Task<Result<ItemContainerKeys>> DecryptContainerKey(ContainerGuids guids, UserKeyChain oldKeyChain)
        {
            var result = await this.GetRemoteContainerConfig(guids);
            // This returns early only when the fetch failed and no value came back.
            if (!result.Success && result.Value == null)
            {
                return Result.Fail<ItemContainerKeys>(string.Empty);
            }

            try
            {
                // The secret copy is disposed when the block ends, after both decryptions have
                // used it.
                using (SecureByteArray secret = oldKeyChain.GetSecret())
                {
                    Result<ContainerUserConfig> config = Decrypt(result.Value.EncryptedUserContainerConfig, oldKeyChain.PublicKey, secret.Buffer, new RemoteContainerUserConfigResolver());
                    Result<ContainerKeys> keysResult = Decrypt(config.Value, secret.Buffer, config.Value.SenderPublicKey);
                    if (!keysResult.Success)
                    {
                        return Result.Fail<ItemContainerKeys>(keysResult.Error);
                    }

                    // The container name and cloud URI come from a local Recent with the same
                    // GUID. Without one, the name is empty, and the URI is set only for cloud
                    // lockers.
                    Recent? recent = _currentUser.Settings.GetRecent(guids.Guid);
                    string cloudUri = string.Empty;
                    if (recent?.IsCloudLocker ?? false)
                    {
                        cloudUri = _currentUser.User.CloudUri;
                    }
                    return Result.Ok(new ItemContainerKeys(recent?.ContainerNameUnextended ?? string.Empty, guids.Guid, keysResult.Value, result.Value.ContainerConfigVersion, result.Value.CryptoConfigVersions, cloudUri));
                }
            }
            catch
            {
                return Result.Fail<ItemContainerKeys>(string.Empty);
            }
        }

        /// <summary>
        /// Lists the emails that have access to a locker: accepted share keys first, then pending
        /// shares, with duplicates kept.
        /// </summary>
        public async Task<Result<List<string>>> GetSharingInfoFromLockerPath(string encryptedPath)
        {
            var emails = new List<string>();

            Result<Config> result = _configurationStorage.Read(encryptedPath);

            // The read must succeed and the config version must be in the supported list. The
            // version check is skipped when the read failed, so result.Value is not touched then.
            if (!result.Success || !Array.Exists(Constants.AvailableContainerConfigVersions, availableVersion => availableVersion == result.Value.ConfigVersion))
            {
                return Result.Fail<List<string>>(result.Error);
            }

            Config config = result.Value;

            VaultSharableItem itemFromVaultResult = await _itemService.GetVaultItem(config.GUID);
            if (itemFromVaultResult == null)
            {
                return Result.Fail<List<string>>(string.Empty);
            }

            foreach (VaultSharableItemKey vaultSharableItemKey in itemFromVaultResult.Keys)
            {
                emails.Add(vaultSharableItemKey.Email);
            }

            foreach (VaultPendingShare vaultPendingShare in itemFromVaultResult.PendingShares)
            {
                emails.Add(vaultPendingShare.Email);
            }

            return Result.Ok(emails);
        }

        /// <summary>
        /// Updates Container crypto config after a successful migration
        /// </summary>
        public async Task<Result> UpdateCryptoVersion(Recent recent)
        {
            // Raises the vault item to config version 3.0.0 first. The Recent is replaced only
            // after the vault update succeeds.
            Result<ItemContainerKeys>? getItemResult = await _itemService.GetItem<ItemContainerKeys>(recent.LockerId);
            if (getItemResult?.Success != true)
            {
                return Result.Fail(getItemResult?.Error ?? string.Empty);
            }

            getItemResult.Value.ConfigVersion = "3.0.0";
            Result result = await _itemService.UpdateItem(getItemResult.Value, recent.LockerId);
            if (!result.Success)
            {
                return result;
            }

            // The replacement Recent carries version 3 with IsNotAccessible and IsShared reset to
            // false; other fields are copied.
            var newRecent = new Recent(recent.LockerId, recent.MappingId, recent.Path, recent.LastAccessed, recent.NewName, recent.UserId, 3, recent.UnitUrl, recent.Permission, false, false);

            _currentUser.Settings.RemoveRecent(recent, true, false);
            _currentUser.Settings.AddToRecents(newRecent, isOpenLocker: false, saveSettings: true);

            return Result.Ok();
        }

        /// <summary>
        /// Updates only the local container config. This is used to migrate lockers from 1.0.0 to 3.0.0, since we need to update
        /// the local container config, but not the remote one.
        /// </summary>
        public void UpdateLocalCryptoVersion(Recent locker)
        {
            // Rewrites the local config with major version 3, keeping its keys, crypto version and
            // users. Failures are logged and end the method without touching the settings.
            Result<Config> configResult = _configurationStorage.Read(locker.EncryptedPath);
            if (!configResult.Success)
            {
                _logger.Error(configResult.Error);
                return;
            }

            Config configToUpdate = configResult.Value;
            Config cryptoConfiguration = new Config(
               configToUpdate.GUID,
               configToUpdate.EncryptionPublicKey,
               configToUpdate.SigningPublicKey,
               3,
               configToUpdate.CryptoConfigVersion,
               configToUpdate.Users);

            Result result = _configurationStorage.Write(locker.EncryptedPath, cryptoConfiguration);
            if (!result.Success)
            {
                _logger.Error(result.Error);
                return;
            }

            var newRecent = new Recent(locker.LockerId, locker.MappingId, locker.Path, locker.LastAccessed, locker.NewName, locker.UserId, 3, locker.UnitUrl, locker.Permission, false, false);
            // Adds a version-3 Recent; the null-conditional skips this when the user has no
            // Settings.
            _currentUser.Settings?.AddToRecents(newRecent, isOpenLocker: false, saveSettings: true);
        }

        /// <summary>
        /// Share locker with other user and dumps updated Config to file
        /// </summary>
        /// <param name="encryptedPath">Encrypted locker path to save config</param>
        /// <param name="receiverKeys">Receiver public keys (computed fingerprints)</param>
        /// <param name="receiverEmail">Receiver email. This will be stored in config</param>
        /// <param name="containerAccess">Container access for current container</param>
        /// <remarks>Sender information will be encrypted with receiver public keys</remarks>
        public async Task<Result<ContainerAccess>> Share(string encryptedPath, UserKeyChain receiverKeys, string receiverEmail, ContainerAccess containerAccess)
        {
            // The Config is the same object the caller holds, so adding a user below changes the
            // caller's containerAccess.Model as well.
            Config config = containerAccess.Model;
            Guid shareMappingId = Guid.NewGuid();

            // The keys are encrypted from the current user to the receiver's public key. The
            // signature, made with the container's signing secret key, covers the ciphertext.
            EncryptedData encryptedFolderKeys = Encrypt(containerAccess.Keys, receiverKeys.PublicKey);
            byte[] signature = MySodium.SignData(encryptedFolderKeys.Data, containerAccess.Keys.SigningSecretKey);
            // The sender's GUID and public key travel with the ciphertext, so the receiver can
            // later decrypt it with that sender key, as Decrypt for ContainerUserConfig does.
            ContainerUserConfig newUserConfig = new ContainerUserConfig(
                config.GUID, _currentUser.KeyChain.Guid, _currentUser.KeyChain.PublicKey,
                encryptedFolderKeys.Nonce, signature, encryptedFolderKeys.Data);

            ShareInfo info = new ShareInfo(receiverKeys.Guid, shareMappingId, _currentUser.KeyChain.Guid, receiverEmail, DateTime.UtcNow);

            // The server share comes first. A later local write failure returns a failure, but the
            // server share is not undone.
            Result shareResult = await _client.ShareContainer(info, newUserConfig);
            if (!shareResult.Success)
            {
                return Result.Fail<ContainerAccess>(shareResult.Error);
            }

            // Create, Open and Restore give a config without public keys or users (the keys and
            // shares live in the vault item), so it has no user list to add the receiver to.
            if (config.Users == null)
            {
                return Result.Ok(containerAccess);
            }

            // The share info is sealed to the container's encryption public key, while the user
            // config is sealed to the receiver's public key.
            byte[] encryptedShareInfo = Encrypt(info, config.EncryptionPublicKey);
            byte[] encryptedContainerUser = Encrypt(newUserConfig, receiverKeys.PublicKey);

            ConfigUser configUser = new ConfigUser(info.MappingId, encryptedShareInfo, encryptedContainerUser);
            config.Users.Add(configUser);
            Result writeResult = _configurationStorage.Write(encryptedPath, config);

            return writeResult.Success
                ? Result.Ok(containerAccess)
                : Result.Fail<ContainerAccess>(writeResult.Error);
        }

        /// <summary>
        /// Reads the locker config and returns an empty emails list
        /// </summary>
        /// <param name="encryptedPath">Encrypted locker path to load config from</param>
        /// <param name="containerAccess">Container access</param>
        /// <returns>Emails list</returns>
        public Result<List<string>> GetSharingInfo(string encryptedPath, ContainerAccess containerAccess)
        {
            var emails = new List<string>();

            // The read only turns a missing or unreadable config into a failure; the config itself
            // is not used.
            Result<Config> result = _configurationStorage.Read(encryptedPath);

            if (!result.Success)
            {
                return Result.Fail<List<string>>(result.Error);
            }

            Config config = result.Value;

            return Result.Ok(emails);
        }

        /// <summary>
        /// Retrieves the user's container GUID records from the backend and decrypts each with the
        /// old key chain.
        /// </summary>
        public async Task<Result<IList<ContainerGuids>>> GetUserContainerGuids(UserKeyChain oldKeyChain)
        {
            IList<ContainerGuids> decGuids = new List<ContainerGuids>();
            Result<uint> guidCountResult = await _client.GetContainerGuidCount();
            if (!guidCountResult.Success)
            {
                return Result.Fail(guidCountResult.Error, decGuids);
            }

            // With a positive count, records 0 to count are requested, so a count of 7 calls
            // GetContainerGuids(0, 7). With a count of 0, the three-argument overload is called
            // with null, 0 and 100.
            var userGuidsResult = guidCountResult.Value > 0 ? await _client.GetContainerGuids(0, guidCountResult.Value) : await _client.GetContainerGuids(null, 0, 100);
            if (!userGuidsResult.Success)
            {
                return Result.Fail(userGuidsResult.Error, decGuids);
            }

            // Entries that fail to decrypt are dropped, so the list can be shorter than the
            // fetched records.
            return Result.Ok((await DecryptContainerGuids(userGuidsResult.Value, oldKeyChain)).Value);
        }

        /// <summary>
        /// Gets the user containers guids from Vault
        /// </summary>
        /// <returns>A list of container/item Ids</returns>
        public async Task<Result<IEnumerable<Guid>>> GetUserItemsGuids()
        {
            // Collects the ids of every vault item of locker-key type.
            IList<VaultSharableItem> allItems = await _itemService.GetItems(new[] { ItemType.LockerKey }, false);

            // The Select is deferred and runs when the caller enumerates it.
            return Result.Ok(allItems.Select(i => i.Id));
        }

        /// <summary>
        /// Decrypts container guids stored on backend
        /// </summary>
        /// <param name="containerGuids">Encrypted container guids</param>
        /// <param name="oldKeyChain">User key to decrypt with</param>
        /// <returns>An <see cref="IList{T}"/> of <see cref="ContainerGuids"/></returns>
        private async Task<Result<IList<ContainerGuids>>> DecryptContainerGuids(IList<EncryptedContainerGuids> containerGuids, UserKeyChain oldKeyChain)
        {
            // There are no awaits here, so the method runs synchronously and always returns
            // success.
            IList<ContainerGuids> decGuids = new List<ContainerGuids>();

            foreach (EncryptedContainerGuids guids in containerGuids)
            {
                try
                {
                    // Each record is sealed-decrypted with the old key chain and deserialized. An
                    // exception skips that record.
                    ContainerGuids decryptedGuids = Deserialize<ContainerGuids>(MySodium.SealDecrypt(guids.Guids, oldKeyChain.GetSecret().Buffer, oldKeyChain.PublicKey).Value, new ContainerGuidsResolver());
                    decGuids.Add(decryptedGuids);
                }
                catch (Exception)
                {
                }
            }

            return Result.Ok(decGuids);
        }

        private async Task<Result<ContainerConfigAndShareListItems>> GetRemoteContainerConfig(ContainerGuids containerGuids)
        {
            // The backend filter is built from the mapping id, the container GUID and the salt.
            Result<ContainerConfigAndShareListItems> result = await _client.GetContainerConfigurationAndShareListItems(new ContainerFilter(new Filters(
                containerGuids.MappingId.ToString(),
                containerGuids.Guid.ToString(),
                containerGuids.Salt)));
            if (!result.Success)
            {
                // The API's own error text is replaced with a localized message.
                return Result.Fail<ContainerConfigAndShareListItems>(Strings.FailedRetrievingContainerConfig);
            }

            return Result.Ok(result.Value);
        }

        /// <summary>
        /// Serializes to UTF-8 JSON bytes with the given contract resolver.
        /// </summary>
        private static byte[] Serialize(object blob, Newtonsoft.Json.Serialization.IContractResolver resolver)
        {
            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer { ContractResolver = resolver };

            MemoryStream memoryStream = new MemoryStream();
            // Disposing the writers flushes them before ToArray. ToArray still works after the
            // memory stream has been closed.
            using (StreamWriter streamWriter = new StreamWriter(memoryStream))
            using (Newtonsoft.Json.JsonWriter jsonTextWriter = new Newtonsoft.Json.JsonTextWriter(streamWriter))
            {
                serializer.Serialize(jsonTextWriter, blob);
            }

            return memoryStream.ToArray();
        }

        /// <summary>
        /// The resolver must match the one used when the bytes were serialized, or fields may not
        /// map back.
        /// </summary>
        private static T Deserialize<T>(byte[] blob, Newtonsoft.Json.Serialization.IContractResolver resolver)
        {
            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer { ContractResolver = resolver };

            using (MemoryStream memoryStream = new MemoryStream(blob))
            using (StreamReader streamReader = new StreamReader(memoryStream))
            using (Newtonsoft.Json.JsonReader jsonTextReader = new Newtonsoft.Json.JsonTextReader(streamReader))
            {
                return serializer.Deserialize<T>(jsonTextReader);
            }
        }

        /// <summary>
        /// Decodes the bytes as text, letting StreamReader detect the encoding and defaulting to
        /// UTF-8.
        /// </summary>
        private static string GetRawJson(byte[] blob)
        {
            string readJson = string.Empty;
            using (MemoryStream memoryStream = new MemoryStream(blob))
            using (StreamReader streamReader = new StreamReader(memoryStream))
            {
                readJson = streamReader.ReadToEnd();
            }

            return readJson;
        }
    }
}
