using System.Threading.Tasks;

namespace EvriLix.Core.Topics.LockerMigration
{
    public interface ILockerMigrationEventsService
    {
        /// <summary>
        /// Records whether deleting a V1 locker succeeded or failed.
        /// </summary>
        Task SuccessfulV1Delete();

        Task FailedV1Delete();

        /// <summary>
        /// Record the migration screens' steps: the outdated lockers shown on the intro, the
        /// update started (from the intro, its tooltip or after a failure), its outcome and retry,
        /// and a V1 locker's download.
        /// </summary>
        Task SendLockersOutdatedV1();

        Task SendLockersOutdatedV2();

        Task SendLockersOutdatedV2V1();

        Task SendUpdateLockers();

        Task SendUpdateLockersToolTip();

        Task UpdateLockersAfterFail();

        Task SendLockersUpdating();

        Task SendSingleLockerMigrationSuccess();

        Task SendMigrationSuccess();

        Task SendMigrationFailure();

        Task SendMigrationTryAgain();

        Task DownloadV1Locker();

        Task SuccessfulV1Download();

        Task FailedV1Download();
    }
}
