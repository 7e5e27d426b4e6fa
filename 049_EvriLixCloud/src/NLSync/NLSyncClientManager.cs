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
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Cloud.RalveRia;
using EvriLix.Cloud.RalveRia.Data;

namespace EvriLix.Cloud.NLSync
{
    /// <summary>
    /// The sync client manager of the older parts, over the native core: a folder's sync and a
    /// legacy locker's migration are handed to the core's facade in the older data format, and the
    /// sync's file progress is raised as SyncProgress. The other operations have no caller in the
    /// build (the core's handlers do those jobs) and are not supported here.
    /// </summary>
    public class NLSyncClientManager : INLSyncClientManager
    {
        private readonly INLCoreTemporaryFacadeService _coreTemporaryFacadeService;

        public event EventHandler<NLCloudProgressEventArgs> SyncProgress;
        public event EventHandler AuthorizationResponseFailed;

        public NLSyncClientManager(INLCoreTemporaryFacadeService coreTemporaryFacadeService)
        {
            _coreTemporaryFacadeService = coreTemporaryFacadeService;
        }

        /// <summary>
        /// The core has one sync for both forms, so isFullSync does not change the call.
        /// </summary>
        public Task<Result<NLCloudSyncResult>> SyncFolder(string source, Locker locker, bool isFullSync = false)
        {
            return _coreTemporaryFacadeService.SyncLockerContents(locker, unit =>
            {
                // As for the sync commands: only a unit with a file update is reported as progress.
                if (unit?.FileStatusUpdate != null)
                {
                    SyncProgress?.Invoke(this, new NLCloudProgressEventArgs(locker, unit.FileStatusUpdate.Path,
                        unit.FileStatusUpdate.ProgressPercent, unit.LockerProgress,
                        unit.FileStatusUpdate.ProgressStatus, unit.FileStatusUpdate.FileSize == 0));
                }
            });
        }

        public Task<Result> MigrateLegacyLocker(Locker locker)
        {
            return _coreTemporaryFacadeService.MigrateV2Locker(locker);
        }

        public void Initialize(Guid uuid, string password, string cloudShardUri) => throw new NotSupportedException();
        public Task<Result<NLCloudKeyGenerationResult>> CheckExistingKeys() => throw new NotSupportedException();
        public Task<Result<NLCloudSyncResult>> ForceSyncFolder(string source, Locker recent) => throw new NotSupportedException();
        public Task<Result<NLCloudSyncResult>> Onload(string source, Locker locker, IEnumerable<SimplifiedNLCloudFile> files = null,
            ILockerContainer container = null) => throw new NotSupportedException();
        public Task<Result<NLCloudSyncResult>> Offload(string source, Locker locker, IEnumerable<SimplifiedNLCloudFile> files = null,
            ILockerContainer container = null) => throw new NotSupportedException();
        public Task RenameRemoteFiles(Locker locker, IEnumerable<SimplifiedNLCloudFile> files, ILockerContainer lockerContainer) => throw new NotSupportedException();
        public Task DeleteRemoteFiles(Locker locker, IEnumerable<SimplifiedNLCloudFile> files) => throw new NotSupportedException();
        public Task<Result<NLCloudSyncResult>> GetLockerMetaData(Locker locker) => throw new NotSupportedException();
        public Task<Result<NLCloudRootContents>> GetCloudRootContents(IEnumerable<Locker> locallyFoundLockers) => throw new NotSupportedException();
        public Task<Result<ICloudUser>> GetUserMetadata() => throw new NotSupportedException();
        public void UpdateSyncCache(Guid lockerId, NLCloudSyncResult content) => throw new NotSupportedException();
        public void UpdateCache(Guid lockerId, NLCloudSyncResult content) => throw new NotSupportedException();
        public Task<Result> DeleteCloudLocker(Locker lockerToDelete) => throw new NotSupportedException();
        public Task<Result> ConvertCloudLocker(Locker lockerToConvert, string source) => throw new NotSupportedException();
        public void KillNlsyncProcesses() => throw new NotSupportedException();
        public bool IsInitialized() => throw new NotSupportedException();
        public void ClearAuthKeys() => throw new NotSupportedException();
        public bool IsNLSyncRunning() => throw new NotSupportedException();
        public Task<Result<NLCloudSyncResult>> GetLockerContent(Locker locker) => throw new NotSupportedException();
        public Task RemoveItemsFromMetadata(Locker locker, IEnumerable<SimplifiedNLCloudFile> files) => throw new NotSupportedException();
        public Task RemoveItemsFromMetadata(Locker locker, string fileName) => throw new NotSupportedException();
        public Task<Result<string>> GetLockerTreeVersion(Locker locker) => throw new NotSupportedException();
        public void UpdateMetadataFromSync(Guid lockerId) => throw new NotSupportedException();
        public Task<Result<IEnumerable<NLCloudSharee>>> GetShares(string shardUrl, Guid lockerId) => throw new NotSupportedException();
        public Task<Result> Share(string shardUrl, Guid lockerId, Guid userId) => throw new NotSupportedException();
        public Task<Result> UnShare(string shardUrl, Guid lockerId, Guid userId) => throw new NotSupportedException();
        public bool AreKeysSet() => throw new NotSupportedException();
    }
}
