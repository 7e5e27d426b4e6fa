/*
 * File explorer container for a V1 locker that is currently migrating. It holds no state and
 * offers no paste. ShouldBeActivated chooses it only when the locker is found, has the V1 crypto
 * version and is reported as migrating by the manager.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.MigrationUI.ViewModels {
    public class V1LockerMigratingExplorerViewModel :
        Screen,
        IFileExplorerContainer {
        private readonly ILockerMigrationManager _lockerMigrationManager;
        private readonly ILockerManager _lockerManager;

        public bool IsPasteEnabled => false;

        public V1LockerMigratingExplorerViewModel(
            ILockerMigrationManager lockerMigrationManager,
            ILockerManager lockerManager) {
            _lockerMigrationManager = lockerMigrationManager;
            _lockerManager = lockerManager;
        }

        public void RefreshContainer() { }

        public Task AfterActivate() {
            return Task.CompletedTask;
        }

        public bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot) {
            Locker locker = _lockerManager.FindLocker(lockerId);

            // An unknown locker id returns false without asking the migration manager.
            if (locker == null) {
                return false;
            }

            return locker.CloudCryptoVersion == MigrationConstants.V1_LOCKER_VERSION && _lockerMigrationManager.IsLockerMigrating(lockerId);
        }
    }
}
