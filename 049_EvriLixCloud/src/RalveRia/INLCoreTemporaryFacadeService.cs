/*
 * Contract that exposes bridge operations in Result-wrapped form. The contents and sync calls hand
 * back the legacy NLCloudSyncResult shape, so a failure travels in the Result instead of a bridge
 * error type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Enums;

namespace EvriLix.Cloud.RalveRia
{
    public interface INLCoreTemporaryFacadeService
    {
        Task<Result<Locker[]>> GetLockersList();
        Task<Result<RalveRiaLockerRemoteStatus>> GetLockerRemoteStatus(Guid lockerId);
        /// <summary>
        /// Batch form of GetLockerRemoteStatus, returning a dictionary keyed by each requested
        /// locker id.
        /// </summary>
        Task<Result<Dictionary<Guid, RalveRiaLockerRemoteStatus>>> GetLockerRemoteStatuses(Guid[] lockerIds);
        Task<Result<NLCloudSyncResult>> SyncLockerContents(
            Locker locker,
            Action<RalveRiaLockerSyncStatusReportUnit> progressCallback);
        Task<Result<NLCloudSyncResult>> GetLockerContent(Locker locker);
        Task<Result> MigrateV2Locker(Locker locker);
        Task<Result> MigrateV1Locker(Locker locker, string destinationPath);
    }
}
