/*
 * Runs the legacy-locker migration for one locker through the sync client manager and logs the
 * error text when it fails.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Cloud.EventArguments;
using EvriLix.Cloud.NLSync;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging;
using System;

namespace EvriLix.Cloud.Handlers
{
    public class LockerVersionMigrationHandler : CloudOperationHandler
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly INLSyncClientManager _nlSyncClientManager;
        public LockerVersionMigrationHandler(
            IInstanceLoader instanceLoader,
            INLSyncClientManager nlSyncClientManager
        ) : base(instanceLoader)
        {
            _nlSyncClientManager = nlSyncClientManager;
        }

        public override async Task<Result> Run([CanBeNull] params object[] parameters)
        {
            // Expects the locker as the first positional argument.
            return await MigrateLegacyLocker((Locker)parameters[0]);
        }

        private async Task<Result> MigrateLegacyLocker(Locker locker)
        {
            // The result is returned unchanged whether or not it succeeded; a failure is only
            // logged here.
            var result = await _nlSyncClientManager.MigrateLegacyLocker(locker);
            if (!result.Success)
            {
                _logger.Error($"Legacy locker migration failed: " + result.Error);
            }

            return result;
        }
    }
}
