/*
 * Decides whether to offer a migration and opens the prompt for it. CheckLockersAndAskUser returns
 * early while a migration is running or when no cloud locker is below the v3 version. Otherwise it
 * runs the prompt in the background through TaskRunner, so the caller does not wait for the user.
 * The migration type passed to the window depends on which locker versions are present.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Core.Functional;
using EvriLix.Core.Migration;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Migration.Services
{
    public interface IMigrationStartService
    {
        void CheckLockersAndAskUser();
    }
    
    public class MigrationStartService : IMigrationStartService
    {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly ILockerMigrationUiService _migrationUiService;
        private readonly ILockerMigrationService _migrationService;
        private IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        
        public MigrationStartService(ITrayLockerManager trayLockerManager, 
            ILockerMigrationUiService migrationUiService, ILockerMigrationService migrationService)
        {
            _trayLockerManager = trayLockerManager;
            _migrationUiService = migrationUiService;
            _migrationService = migrationService;
        }
        
        public void CheckLockersAndAskUser()
        {
            if (_migrationService.IsMigrationRunning())
            {
                return;
            }

            var lockersToMigrate = GetLegacyCloudLockers();
            if (!lockersToMigrate.Any())
            {
                return;
            }
            
            TaskRunner.Run(AskForUserDecisionAndStartMigration, lockersToMigrate);
        }

        private bool CanPostponeMigration()
        {
            // Looks at every tray locker, not just the cloud lockers selected for migration.
            return _trayLockerManager.Lockers.Any(x => x.CloudCryptoVersion < MigrationConstants.V2_LOCKER_VERSION);
        }

        private Locker[] GetLegacyCloudLockers()
        {
            return _trayLockerManager.Lockers
                .Where(x => x.Type == LockerType.Cloud && x.CloudCryptoVersion < MigrationConstants.V3_LOCKER_VERSION).ToArray();
        }

        private async Task AskForUserDecisionAndStartMigration(Locker[] lockersToMigrate)
        {
            try
            {
                // The window asks the user; its start button starts the migration through
                // ILockerMigrationService. A failed prompt call is only logged.
                var hasV2Lockers = lockersToMigrate.Any(x => x.CloudCryptoVersion == MigrationConstants.V2_LOCKER_VERSION);
                // With no tray locker below the v2 version, the type is V2Locked. Otherwise it is
                // AllLocked when a v2 locker is among those to migrate, and V1Locked when none is.
                // For example, one v1 and one v2 cloud locker give AllLocked, while only v2
                // lockers give V2Locked.
                await _migrationUiService.ShowMigrationWindow(lockersToMigrate, !CanPostponeMigration() ? LockersMigrationType.V2Locked
                    : hasV2Lockers ? LockersMigrationType.AllLocked : LockersMigrationType.V1Locked);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to get user response regarding migration start.", e);
            }
        }
    }
}
