/*
 * Builds the command models passed to the NLSync tool, each filled from this user's connection
 * settings and keys. Every public Get…Cmd starts from GetSimpleCommandModel, which adds server,
 * uuid, password, metadata directory and a timestamped log path, plus decrypted root-folder keys
 * in business mode. GetBasicCommandModel then adds an identity key pair, and
 * GetDestinationCommandModel adds the locker path. Keys stored by SetAuthKeys change which pair
 * basic models carry until ClearAuthKeys runs. Paths that need the keychain throw
 * KeychainNotSetException when GetUnlockedKeyChain returns null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Threading.Tasks;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Core.Contracts;
using EvriLix.Core.Crypto;
using EvriLix.Core.Exception;
using EvriLix.Core.Extensions;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.UserSettings;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using Sodium;
using static EvriLix.Cloud.CloudConstants;

namespace EvriLix.Cloud.NLSync
{
	public class NLSyncDataContractService : Contracts.INLSyncDataContractService
	{
		private readonly string _serverUrl;

		private Guid _uuid;

		private readonly string _password;

		/// <summary>
		/// Null until SetAuthKeys is called. Only when both its public and private key are
		/// non-blank do locker-less commands and lockers up to crypto version 2 use this pair
		/// instead of the keychain's.
		/// </summary>
		private NLSync.DataContracts.NLCloudKeyGenerationResult _authKeys = null;

		/// <summary>
		/// Per-user metadata folder: PathConstants.MetadataPath formatted with the user id, created
		/// in the constructor if it doesn't exist.
		/// </summary>
		private readonly string _dataDirectory;

		private readonly ICurrentUser _currentUser;

		private readonly IItemKeyService _itemKeyService;

		private readonly IKeyChainLockService _keyChainLockService;

		public NLSyncDataContractService(
			ICurrentUser currentUser,
			IKeyChainLockService keyChainLockService,
			IItemKeyService itemKeyService,
			string serverUrl,
			Guid uuid,
			string password
		)
		{
			_keyChainLockService = keyChainLockService;
			_itemKeyService = itemKeyService;
			_currentUser = currentUser;

			_serverUrl = serverUrl;
			_uuid = uuid;
			_password = password;

			// Dereferences _currentUser.User, so a user must be loaded before this service is
			// constructed.
			_dataDirectory = String.Format(PathConstants.MetadataPath, _currentUser.User.Id);

			if (!IO.DirectoryExists(_dataDirectory))
				IO.CreateDirectory(_dataDirectory);
		}

		public void SetAuthKeys(NLSync.DataContracts.NLCloudKeyGenerationResult keys)
		{
			_authKeys = keys;
		}

		public void ClearAuthKeys()
		{
			_authKeys = null;
		}

		/// <summary>
		/// A whitespace-only server URL or password, or an empty uuid, counts as unset; all three
		/// must be present for true.
		/// </summary>
		public bool IsBasicInitialized()
		{
			return !(
					string.IsNullOrWhiteSpace(_serverUrl)
					|| _uuid == Guid.Empty
					|| string.IsNullOrWhiteSpace(_password)
				);
		}

		/// <summary>
		/// Reports only that a non-null value was set since the last clear. It doesn't check that
		/// the keys are non-blank, which GetBasicCommandModel checks separately.
		/// </summary>
		public bool IsKeysSet()
		{
			return _authKeys != null;
		}

		private string GetDebugPath()
		{
			return null;
		}

		private string GetReleaseLogPath()
		{
			// Called once per model, so each command gets its own log path stamped with local time
			// to milliseconds; the invariant culture keeps the format independent of the user's
			// culture.
			return String.Format(NLCloudCliDebugOutputPath, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss.fff", CultureInfo.InvariantCulture));
		}

		private async Task<T> GetSimpleCommandModel<T>()
			where T : NLSyncSimpleCommandBaseModel, new()
		{
			var model = new T
			{
				ServerUrl = _serverUrl,
				Uuid = _uuid,
				Password = _password,
				DataDirectory = _dataDirectory,
				DebugPath = GetDebugPath(),
				ReleaseLog = GetReleaseLogPath()
			};

			if (_currentUser.User?.OrganizationUser != null)
			{
				// Business mode needs both an organization user and a root folder; a null root
				// folder leaves the model in personal mode with no organization fields set.
				var rootFolder = await _itemKeyService.GetRootFolder();
				if (rootFolder != null)
				{
					model.IsBusinessMode = true;
					model.OrganizationKeyId = _currentUser.User.OrganizationKey.Uuid;
					model.OrganizationItemPublicKey = _currentUser.User.OrganizationKey.ItemPublicKey;
					model.OrganizationSecretPublicKey = _currentUser.User.OrganizationKey.SecretPublicKey;
					model.RootFolderId = rootFolder.Id;
					model.RootFolderPublicKey = rootFolder.PublicKey;
					model.RootFolderSecretPublicKey = rootFolder.SecretPublicKey;

					// The root folder's private keys arrive sealed and are opened with the
					// keychain's secret and public key, so a null keychain aborts the whole
					// command.
					var keyChain = _keyChainLockService.GetUnlockedKeyChain();

					if (keyChain == null)
						throw new KeychainNotSetException();

					// The secret bytes are disposed as soon as both root-folder keys are
					// decrypted.
					using (var senderKey = keyChain.GetSecretBytes())
					{
						model.RootFolderPrivateKey = MySodium.SealCurvedDecrypt(
							rootFolder.ItemKey.EncryptedItemPrivateKey,
							senderKey.Buffer,
							keyChain.PublicKey
						).Value;

						model.RootFolderSecretPrivateKey = MySodium.SealCurvedDecrypt(
							rootFolder.ItemKey.EncryptedSecretPrivateKey,
							senderKey.Buffer,
							keyChain.PublicKey
						).Value;
					}
				}
			}
			return model;
		}

		private async Task<T> GetBasicCommandModel<T>(Locker locker = null)
			where T : NLSyncCommandBaseModel, new()
		{
			var model = await GetSimpleCommandModel<T>();

			if (locker is { CloudCryptoVersion: > 2 })
			{
				// Lockers above crypto version 2 always use the keychain pair and ignore
				// _authKeys. For example, version 3 gets LockerVersion "3.0.0", and the locker's
				// UnitUrl replaces the server URL from GetSimpleCommandModel.
				SetBasicModelFromKeyChain(ref model);
				model.LockerVersion = GetLockerVersion(locker.CloudCryptoVersion);
				model.ServerUrl = locker.UnitUrl;
				return model;
			}

			if (string.IsNullOrWhiteSpace(_authKeys?.PublicKey) || string.IsNullOrWhiteSpace(_authKeys?.PrivateKey))
			{
				// Falls back to the keychain when either auth key is missing or blank; this covers
				// null lockers and lockers up to version 2.
				SetBasicModelFromKeyChain(ref model);
			}
			else
			{
				// IdentityKeyId is set only by the keychain path, so it stays unset on this
				// branch.
				model.PublicKey = _authKeys?.PublicKey;
				model.PrivateKey = _authKeys?.PrivateKey;
			}

			return model;
		}

		/// <summary>
		/// Writes the base64 public key, the base64 secret key and the keychain guid. The ref
		/// argument and the return value are the same object, and callers ignore the return.
		/// </summary>
		private T SetBasicModelFromKeyChain<T>(ref T model)
			where T : NLSyncCommandBaseModel, new()
		{
			var keyChain = _keyChainLockService.GetUnlockedKeyChain();
			if (keyChain == null)
				throw new KeychainNotSetException();

			using (var keyChainBytes = keyChain.GetSecretBytes())
			{
				model.PublicKey = keyChain.PublicKey.BinaryToBase64();
				// The base64 text is a separate string, so disposing keyChainBytes at the end of
				// the block doesn't affect it.
				model.PrivateKey = keyChainBytes.Buffer.BinaryToBase64();
				model.IdentityKeyId = keyChain.Guid.ToString();
			}

			return model;
		}

		private async Task<T> GetDestinationCommandModel<T>(Locker locker)
		    where T : NLSyncDestinationCommandModel, new()
		{
			// Passing the locker lets version 3+ lockers switch to the keychain pair and their own
			// UnitUrl before Destination is set.
			var model = await GetBasicCommandModel<T>(locker);

			model.Destination = GetLockerPath(locker);

			return model;
		}

		/// <summary>
		/// Crypto version 2 yields "2.0.0" and 3 yields "3.0.0".
		/// </summary>
		public string GetLockerVersion(int cloudCryptoVersion)
		{
			return $"{cloudCryptoVersion}.0.0";
		}

		/// <summary>
		/// Destination is the locker id as lowercase text, shared by every command built through
		/// GetDestinationCommandModel.
		/// </summary>
		private string GetLockerPath(Locker locker) => locker.LockerId.ToString().ToLower() ?? "";

		public async Task<GenerateKeysCommandModel> GetKeysGenerateCmd()
		{
			// Key generation uses the simple model, so no identity key pair is attached; in
			// business mode it still needs the keychain for the root-folder keys.
			return await GetSimpleCommandModel<GenerateKeysCommandModel>();
		}

		public async Task<LockersListCommandModel> GetLockersListCmd(string encryptedLockers)
		{
			// No locker is passed, so the pair comes from _authKeys or the keychain and the
			// configured server URL stays.
			var model = await GetBasicCommandModel<LockersListCommandModel>();

			model.EncryptedLockerList = encryptedLockers;

			return model;
		}

		public async Task<LockerContentCommandModel> GetLockerContentCmd(Locker locker)
		{
			return await GetDestinationCommandModel<LockerContentCommandModel>(locker);
		}

		public async Task<SyncProgressCommandModel> GetSyncProgressCmd(string source, Locker locker)
		{
			var model = await GetDestinationCommandModel<SyncProgressCommandModel>(locker);

			model.Source = source;
			// Only exactly AclEnum.R sets IsReadOnly; any other permission value leaves it false.
			model.IsReadOnly = locker.Permission == AclEnum.R;

			return model;
		}

		public async Task<FullSyncProgressCommandModel> GetFullSyncProgressCmd(string source, Locker locker)
		{
			var model = await GetDestinationCommandModel<FullSyncProgressCommandModel>(locker);

			model.Source = source;
			// Same read-only rule as GetSyncProgressCmd.
			model.IsReadOnly = locker.Permission == AclEnum.R;

			return model;
		}

		public async Task<ForceSyncProgressCommandModel> GetForceSyncProgressCmd(string source, Locker locker)
		{
			var model = await GetDestinationCommandModel<ForceSyncProgressCommandModel>(locker);

			model.Source = source;
			// Same read-only rule as GetSyncProgressCmd.
			model.IsReadOnly = locker.Permission == AclEnum.R;

			return model;
		}

		public async Task<OnloadProgressCommandModel> GetOnloadProgressCmd(string source, Locker locker, string files)
		{
			var model = await GetDestinationCommandModel<OnloadProgressCommandModel>(locker); ;

			model.Source = source;
			// The file list arrives as one preformatted string and is passed through unchanged, as
			// in the offload command.
			model.OnloadList = files;

			return model;
		}

		public async Task<OffloadProgressCommandModel> GetOffloadProgressCmd(string source, Locker locker, string files)
		{
			var model = await GetDestinationCommandModel<OffloadProgressCommandModel>(locker);

			model.Source = source;
			model.OffloadList = files;

			return model;
		}

		public async Task<DeleteCommandModel> GetDeleteCmd(Locker locker, string filePath)
		{
			var model = await GetDestinationCommandModel<DeleteCommandModel>(locker);

			model.FilePath = filePath;
			// The locker's CloudTreeVersion goes along as Etag, as it does for renames.
			model.Etag = locker.CloudTreeVersion;

			return model;
		}

		public async Task<DeleteLockerCommandModel> GetLockerDeleteCmd(Locker locker)
		{
			return await GetDestinationCommandModel<DeleteLockerCommandModel>(locker);
		}

		public async Task<LockerConvertCommandModel> GetLockerConvertCmd(Locker locker, string source)
		{
			var model = await GetDestinationCommandModel<LockerConvertCommandModel>(locker);

			model.Source = source;

			return model;
		}

		public async Task<RenameCommandModel> GetRenameCmd(Locker locker, string oldFilePath, string newFilePath)
		{
			var model = await GetDestinationCommandModel<RenameCommandModel>(locker);

			model.OldFilePath = oldFilePath;
			model.NewFilePath = newFilePath;
			model.Etag = locker.CloudTreeVersion;

			return model;
		}

		public async Task<LegacyLockerMigrationCommandModel> GetLockerVersionMigrationCmd(Locker locker)
		{
			// The Extra keys come from the keychain even when the model's own pair came from
			// _authKeys. The target is fixed at "3.0.0", while LockerVersion gives the current
			// version; a version 2 locker gets "2.0.0".
			var keyChain = _keyChainLockService.GetUnlockedKeyChain();
			var model = await GetDestinationCommandModel<LegacyLockerMigrationCommandModel>(locker);

			model.MigratingToVersion = "3.0.0";
			model.ExtraPrivateKey = (keyChain?.GetSecretBytes().Buffer).BinaryToBase64();
			model.ExtraPublicKey = (keyChain?.PublicKey).BinaryToBase64();
			// Overrides any IdentityKeyId from GetBasicCommandModel, so the keychain's identity is
			// named even on the _authKeys path.
			model.IdentityKeyId = keyChain?.Guid.ToString();
			model.LockerVersion = GetLockerVersion(locker.CloudCryptoVersion);

			return model;
		}

		public async Task<UserMetadataCommandModel> GetUserMetadataCmd()
		{
			// Uses the simple model, so no identity key pair is attached.
			return await GetSimpleCommandModel<UserMetadataCommandModel>();
		}

		public async Task<ListSharesCommandModel> GetListSharesCmd(string shardUrl, Guid lockerId)
		{
			// Share commands use the simple model, so they carry no identity key pair. The shard
			// URL replaces the server URL, and the raw locker id, not GetLockerPath, becomes
			// Destination.
			var model = await GetSimpleCommandModel<ListSharesCommandModel>();

			model.Destination = lockerId.ToString();
			model.ServerUrl = shardUrl;

			return model;
		}

		public async Task<LockerShareCommandModel> GetLockerShareCmd(
			string shardUrl,
			Guid lockerId,
			Guid userId
		)
		{
			var model = await GetSimpleCommandModel<LockerShareCommandModel>();

			model.Destination = lockerId.ToString();
			model.ServerUrl = shardUrl;
			// The sharee is identified by user id text; unsharing builds the same three fields.
			model.ShareeId = userId.ToString();

			return model;
		}

		public async Task<LockerUnShareCommandModel> GetLockerUnShareCmd(
			string shardUrl,
			Guid lockerId,
			Guid userId
		)
		{
			var model = await GetSimpleCommandModel<LockerUnShareCommandModel>();

			model.Destination = lockerId.ToString();
			model.ServerUrl = shardUrl;
			model.ShareeId = userId.ToString();

			return model;
		}
	}
}
