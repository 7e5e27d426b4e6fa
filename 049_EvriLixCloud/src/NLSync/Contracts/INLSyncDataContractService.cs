/*
 * Builds a distinct command model type for each cloud operation through asynchronous factory
 * methods, and holds authentication key state that can be set, checked and cleared. Being
 * internal, it is reachable only within its own assembly.
 */
using EvriLix.Cloud.NLSync.DataContracts;
using EvriLix.Data.Lockers;
using System;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.NLSync.Contracts
{
    internal interface INLSyncDataContractService
    {
        bool IsBasicInitialized();
        /// <summary>
        /// Key state is checked apart from basic initialization and is changed through SetAuthKeys
        /// and ClearAuthKeys.
        /// </summary>
        bool IsKeysSet();
        void SetAuthKeys(NLCloudKeyGenerationResult keys);
        void ClearAuthKeys();
        string GetLockerVersion(int cloudCryptoVersion);

        Task<GenerateKeysCommandModel> GetKeysGenerateCmd();
        Task<LockersListCommandModel> GetLockersListCmd(string encryptedLockers);
        Task<LockerContentCommandModel> GetLockerContentCmd(Locker locker);

        /// <summary>
        /// The progress factories take a source path plus the locker; onload and offload also take
        /// the file list already flattened into one string.
        /// </summary>
        Task<SyncProgressCommandModel> GetSyncProgressCmd(string source, Locker locker);
        Task<FullSyncProgressCommandModel> GetFullSyncProgressCmd(string source, Locker locker);
        Task<ForceSyncProgressCommandModel> GetForceSyncProgressCmd(string source, Locker locker);
        Task<OnloadProgressCommandModel> GetOnloadProgressCmd(string source, Locker locker, string files);
        Task<OffloadProgressCommandModel> GetOffloadProgressCmd(string source, Locker locker, string files);
        Task<DeleteCommandModel> GetDeleteCmd(Locker locker, string filePath);
        Task<DeleteLockerCommandModel> GetLockerDeleteCmd(Locker locker);
        Task<LockerConvertCommandModel> GetLockerConvertCmd(Locker locker, string source);
        Task<RenameCommandModel> GetRenameCmd(Locker locker, string oldFilePath, string newFilePath);

        Task<UserMetadataCommandModel> GetUserMetadataCmd();

        /// <summary>
        /// Share commands address a shard URL and a locker id directly instead of a Locker object.
        /// </summary>
        Task<ListSharesCommandModel> GetListSharesCmd(string shardUrl, Guid lockerId);
        Task<LockerShareCommandModel> GetLockerShareCmd(string shardUrl, Guid lockerId, Guid userId);
        Task<LockerUnShareCommandModel> GetLockerUnShareCmd(string shardUrl, Guid lockerId, Guid userId);

        Task<LegacyLockerMigrationCommandModel> GetLockerVersionMigrationCmd(Locker locker);
    }
}
