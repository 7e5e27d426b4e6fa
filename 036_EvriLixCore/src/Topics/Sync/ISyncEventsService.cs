/*
 * Declares sync outcome operations in two parallel sets plus four parameterless operations. The
 * Deprecated set takes NLCloud types, and the current set takes RalveRia types.
 */
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Core.Topics.Sync
{
    public interface ISyncEventsService
    {
        Task SyncLockerSuccessDeprecated(NLCloudSyncResult result, Locker locker);
        Task SyncLockerFailDeprecated(NLCloudSyncResult result);
        /// <summary>
        /// The deprecated file failure takes an explicit batchSize, which the current SyncFileFail
        /// lacks.
        /// </summary>
        Task SyncFileFailDeprecated(SimplifiedNLCloudFile[] files, int batchSize, Locker locker);
        
        Task SyncLockerSuccess(RalveRiaSyncResult result, Locker locker);
        /// <summary>
        /// Both failure variants omit the Locker that the success variants take.
        /// </summary>
        Task SyncLockerFail(RalveRiaSyncResult result);
        Task SyncFileFail(RalveRiaFileInfo[] files, Locker locker);

        Task LockerSyncStart();
        Task SyncFailCancel();
        Task SyncFailExportAndSync();
        Task SyncFailSyncWithoutSaving();
    }
}
