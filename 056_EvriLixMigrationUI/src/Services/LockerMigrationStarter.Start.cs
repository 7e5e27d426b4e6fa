using System.Linq;
using EvriLix.Data.Lockers;

namespace EvriLix.MigrationUI.Services
{
    /// <summary>
    /// The starts: each hands the lockers to the background process's migration and returns at once.
    /// </summary>
    public partial class LockerMigrationStarter
    {
        public void StartV2Migration()
        {
            Locker[] lockersToMigrate = this._lockerManager.Lockers.Where(this.IsV2MigrationLocker).ToArray();
            this._taskManager.RunInBackground(this._lockerMigrationService.MigrateLockers, lockersToMigrate);
        }

        /// <summary>
        /// The migration service takes a v1 locker as it is (it downloads it in place), so the folder
        /// the user chose is not passed on: the service has no call that takes one.
        /// </summary>
        public void StartV1Migration(Locker locker, string filesDownloadDestinationPath)
        {
            this._taskManager.RunInBackground(this._lockerMigrationService.MigrateLockers, new[] { locker });
        }
    }
}
