/*
 * Migrates one legacy locker by handing it to the facade's MigrateV2Locker and returning that
 * result unchanged. A failed result is also written to the error log with its message before it is
 * returned. Callers therefore still need to check Success themselves; this class only records the
 * failure and never retries.
 */
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using System.Threading.Tasks;

namespace EvriLix.Cloud.Service
{
    public class LockerMigrationCloudService : ILockerMigrationCloudService
    {
        private readonly INLCoreTemporaryFacadeService _coreTemporaryFacadeService;
        private readonly IMelranexLogger _logger;

        public LockerMigrationCloudService(INLCoreTemporaryFacadeService coreTemporaryFacadeService, IMelranexLogger logger)
        {
            _coreTemporaryFacadeService = coreTemporaryFacadeService;
            _logger = logger;
        }

        public async Task<Result> MigrateLegacyLocker(Locker locker)
        {
            var result = await _coreTemporaryFacadeService.MigrateV2Locker(locker);
            if (result.Success == false)
            {
                _logger.Error("Legacy locker migration failed: " + result.Error, null, MelranexLoggerScope.Language);
            }
            return result;
        }

    }
}
