using EvriLix.Cloud.Models;
using EvriLix.Cloud.Queue.Interfaces;
using EvriLix.Core.Migration;

namespace EvriLix.Migration.Services
{
    /// <summary>
    /// Gates cloud sync queue items while a locker migration runs: only migration-created items
    /// pass, so operations queued asynchronously meanwhile cannot interfere with it.
    /// </summary>
    public class MigrationQueueItemValidator : ICloudQueueItemValidator
    {
        private readonly ILockerMigrationService _lockerMigrationService;

        public MigrationQueueItemValidator(ILockerMigrationService lockerMigrationService)
        {
            _lockerMigrationService = lockerMigrationService;
        }

        public bool IsValid(QueueItem item)
        {
            // With no migration running, every item passes unchecked.
            if (!_lockerMigrationService.IsMigrationRunning())
            {
                return true;
            }

            //When the app is doing the migrations avoid process new operations
            //This is import because some part of the code are asynchronous and will be adding new messages to the queue
            //This new operation could interfere with the migration making it crash.
            if (item.Origin == EvriLix.Cloud.Enum.ItemOrigin.Migration)
            {
                return true;
            }

            // Items from any other origin are rejected during migration.
            return false;
        }
    }
}
