/*
 * Blocks every locker action while a migration runs: all five checks ignore the locker they get,
 * even null, and return the negation of the migration manager's running flag, so the answer is the
 * same for every locker at any one moment.
 */
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Lockers;

namespace EvriLix.MigrationUI.Services {
    public class LockerMigrationAllowedActionValidator : IFeatureLockerActionValidator {
        private readonly ILockerMigrationManager _lockerMigrationManager;

        public LockerMigrationAllowedActionValidator(ILockerMigrationManager lockerMigrationManager) {
            _lockerMigrationManager = lockerMigrationManager;
        }

        public bool CanEditAddDeleteFiles(Locker locker) {
            return IsAnyActionAllowedOnLocker();
        }

        public bool CanHandleUserAccess(Locker locker) {
            return IsAnyActionAllowedOnLocker();
        }

        public bool CanHandleOwnerAccess(Locker locker) {
            return IsAnyActionAllowedOnLocker();
        }

        public bool CanRenameLocker(Locker locker) {
            return IsAnyActionAllowedOnLocker();
        }

        public bool CanDeleteLocker(Locker locker) {
            return IsAnyActionAllowedOnLocker();
        }

        /// <summary>
        /// Shared by every check, so changing it changes the rule for all actions at once.
        /// </summary>
        private bool IsAnyActionAllowedOnLocker() {
            return !_lockerMigrationManager.IsMigrationRunning();
        }
    }
}
