/*
 * Runs a migration over a list of lockers one at a time, sending each to the v1 or v2 migration
 * service according to its cloud crypto version. A flag turns away overlapping runs, and
 * IsMigrationRunning reports it; MigrationStartService reads it before prompting. The UI service
 * is told when the run starts and, whatever the outcome, when it finishes, along with whether
 * every locker succeeded.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Migration;
using EvriLix.Data.Defaults;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Migration.Services
{
    public class LockerMigrationService : IGrpcService<ILockerMigrationService>, ILockerMigrationService
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        private readonly ILockerV1MigrationService _lockerV1MigrationService;
        private readonly ILockerV2MigrationService _lockerV2MigrationService;
        private readonly ILockerMigrationUiService _lockerMigrationUiService;

        /// <summary>
        /// Set at the start of MigrateLockers and cleared only in its innermost finally.
        /// </summary>
        private bool _isMigrationRunning = false;

        public LockerMigrationService(ILockerV1MigrationService lockerV1MigrationService, 
            ILockerV2MigrationService lockerV2MigrationService,
            ILockerMigrationUiService lockerMigrationUiService)
        {
            _lockerV1MigrationService = lockerV1MigrationService;
            _lockerV2MigrationService = lockerV2MigrationService;
            _lockerMigrationUiService = lockerMigrationUiService;
        }

        public bool IsMigrationRunning()
        {
            return _isMigrationRunning;
        }

        public async Task MigrateLockers(Data.Lockers.Locker[] lockersToMigrate)
        {
            if (_isMigrationRunning)
            {
                _logger.Warning("Tried to start locker migration, but migration is already running.");
                return;
            }

            _isMigrationRunning = true;
            var success = false;
            
            try
            {
                await _lockerMigrationUiService.HandleMigrationStarted();
                
                // Lockers are migrated in array order, and the first failure, including an unknown
                // version, stops the loop; lockers already migrated stay migrated.
                foreach (var locker in lockersToMigrate)
                {
                    if (IsV1Locker(locker))
                    {
                        await _lockerV1MigrationService.MigrateV1Locker(locker);
                    }
                    else if (IsV2Locker(locker))
                    {
                        await _lockerV2MigrationService.MigrateV2Locker(locker);
                    }
                    else
                    {
                        throw new Exception(
                            $"Unexpected locker in migration: {locker.LockerId} version: {locker.CloudCryptoVersion}");
                    }
                }

                success = true;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers learn of the failure only
                // through success being false when it is passed to the UI.
                _logger.Error("Locker migration failed.", e);
            }
            finally
            {
                // The nested finally clears the running flag even if notifying the UI throws, so a
                // failed UI call cannot block later migrations; that UI exception still propagates
                // to the caller.
                try
                {
                    await _lockerMigrationUiService.HandleMigrationFinished(success);
                }
                finally
                {
                    _isMigrationRunning = false;
                }
            }
        }

        private static bool IsV1Locker(Data.Lockers.Locker x)
        {
            return x.CloudCryptoVersion == MigrationConstants.V1_LOCKER_VERSION;
        }

        private static bool IsV2Locker(Data.Lockers.Locker x)
        {
            return x.CloudCryptoVersion == MigrationConstants.V2_LOCKER_VERSION;
        }
    }
}
