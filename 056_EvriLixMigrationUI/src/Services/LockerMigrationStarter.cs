/*
 * Holds what the migration starter works with: the shared migration manager, the locker migration
 * service client, and the locker and task managers. It also decides which lockers count for a V2
 * migration.
 */
using EvriLix.Core.Functional;
using EvriLix.Core.Migration;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.SystemBase.Utils;

namespace EvriLix.MigrationUI.Services
{
    [AppScope(Scope.SingleInstance, true, AppUsing.Client)]
    public partial class LockerMigrationStarter : ILockerMigrationStarter
    {
        private readonly ILockerMigrationManager _lockerMigrationManager;
        private readonly ILockerMigrationService _lockerMigrationService;
        private readonly ILockerManager _lockerManager;
        private readonly ITaskManager _taskManager;

        public LockerMigrationStarter(
            ILockerMigrationManager lockerMigrationManager,
            ILockerMigrationService lockerMigrationService,
            ILockerManager lockerManager,
            ITaskManager taskManager)
        {
            this._lockerMigrationManager = lockerMigrationManager;
            this._lockerMigrationService = lockerMigrationService;
            this._lockerManager = lockerManager;
            this._taskManager = taskManager;
        }

        /// <summary>
        /// True only when the crypto version equals the V2 constant and the shared manager still
        /// holds the id, so lockers finished through MigrationFinishedForLocker or cleared at
        /// logout drop out.
        /// </summary>
        private bool IsV2MigrationLocker(Locker x)
        {
            return x.CloudCryptoVersion == MigrationConstants.V2_LOCKER_VERSION &&
                   this._lockerMigrationManager.IsMigrationLocker(x.LockerId);
        }
    }
}
