/*
 * Drives cloud sync for lockers: it is set up with a user id, password and shard URI, then syncs,
 * onloads, offloads, renames, deletes, converts and migrates lockers and reads their metadata and
 * shares. Most outcomes come back wrapped in Result, while sync progress and authorization
 * failures are raised as events. It also keeps per-locker caches and can kill NLSync processes.
 */
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Cloud.EventArguments;
using EvriLix.Cloud.NLSync.DataContracts;

namespace EvriLix.Cloud.NLSync.Interfaces
{
    public interface INLSyncClientManager
    {
        event EventHandler<NLCloudProgressEventArgs> SyncProgress;
        event EventHandler AuthorizationResponseFailed;

        /// <summary>
        /// Takes the password as a plain string; the shard URI given here is separate from the
        /// shardUrl argument that the sharing calls accept on each call.
        /// </summary>
        void Initialize(Guid uuid, string password, string cloudShardUri);
        Task<Result<NLCloudKeyGenerationResult>> CheckExistingKeys();

        /// <summary>
        /// Full sync is opt-in: callers that omit isFullSync get the default of false.
        /// </summary>
        Task<Result<NLCloudSyncResult>> SyncFolder(
            string source,
            Locker locker, 
            bool isFullSync = false);

        Task<Result<NLCloudSyncResult>> ForceSyncFolder(string source, Locker recent);

        /// <summary>
        /// Both files and container default to null, so a call may pass only a source and a locker.
        /// </summary>
        Task<Result<NLCloudSyncResult>> Onload(
            string source, 
            Locker locker,
            IEnumerable<SimplifiedNLCloudFile> files = null,
            ILockerContainer container = null);

        Task<Result<NLCloudSyncResult>> Offload(
            string source,
            Locker locker,
            IEnumerable<SimplifiedNLCloudFile> files = null,
            ILockerContainer container = null);

        Task RenameRemoteFiles(Locker locker, IEnumerable<SimplifiedNLCloudFile> files, ILockerContainer lockerContainer);
        Task DeleteRemoteFiles(Locker locker, IEnumerable<SimplifiedNLCloudFile> files);
        Task<Result<NLCloudSyncResult>> GetLockerMetaData(Locker locker);
        Task<Result<NLCloudRootContents>> GetCloudRootContents(IEnumerable<Locker> locallyFoundLockers);

        Task<Result<ICloudUser>> GetUserMetadata();

        /// <summary>
        /// Both cache update calls take the same arguments, keyed by locker id.
        /// </summary>
        void UpdateSyncCache(Guid lockerId, NLCloudSyncResult content);
        void UpdateCache(Guid lockerId, NLCloudSyncResult content);
        Task<Result> DeleteCloudLocker(Locker lockerToDelete);
        Task<Result> ConvertCloudLocker(Locker lockerToConvert, string source);
        void KillNlsyncProcesses();
        bool IsInitialized();
        void ClearAuthKeys();
        bool IsNLSyncRunning();
        Task<Result<NLCloudSyncResult>> GetLockerContent(Locker locker);
        /// <summary>
        /// Files can be removed from metadata either as a batch or by a single file name.
        /// </summary>
        Task RemoveItemsFromMetadata(Locker locker, IEnumerable<SimplifiedNLCloudFile> files);
        Task RemoveItemsFromMetadata(Locker locker, string fileName);
        Task<Result<string>> GetLockerTreeVersion(Locker locker);
        void UpdateMetadataFromSync(Guid lockerId);

        Task<Result<IEnumerable<NLCloudSharee>>> GetShares(string shardUrl, Guid lockerId);
        Task<Result> Share(string shardUrl, Guid lockerId, Guid userId);
        Task<Result> UnShare(string shardUrl, Guid lockerId, Guid userId);

        Task<Result> MigrateLegacyLocker(Locker locker);

        bool AreKeysSet();
    }
}
