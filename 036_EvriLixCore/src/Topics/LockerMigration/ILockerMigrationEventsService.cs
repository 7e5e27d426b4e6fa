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
    }
}
