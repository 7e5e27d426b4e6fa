/*
 * Migrates one v2 cloud locker in a single step. It publishes QueueMigrateLegacyLocker with a
 * callback and waits for that callback through AsyncOperationFromCallback, reporting 50 percent
 * before and 100 percent after. If the step throws, MigrateV2Locker exits before the finished
 * notification is sent.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Messages;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.Core.Migration;
using EvriLix.Migration.Helpers;

namespace EvriLix.Migration.Services
{
    public interface ILockerV2MigrationService
    {
        Task MigrateV2Locker(Data.Lockers.Locker locker);
    }
    
    public class LockerV2MigrationService : ILockerV2MigrationService
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        private readonly ILockerMigrationUiService _lockerMigrationUiService;
        private readonly IMediator _mediator;

        public LockerV2MigrationService(ILockerMigrationUiService lockerMigrationUiService, IMediator mediator) 
        {
            _lockerMigrationUiService = lockerMigrationUiService;
            _mediator = mediator;
        }
        
        public async Task MigrateV2Locker(Data.Lockers.Locker locker)
        {
            await _lockerMigrationUiService.HandleSingleLockerMigrationStarted(locker.LockerId);
            // No progress is observed during the single step, so the UI goes straight from this
            // fixed midpoint to 100.
            await UpdateProgress(locker.LockerId, 50);
            await new AsyncOperationFromCallback<Core.Functional.Result<Data.Lockers.Locker>>(
                ProcessCallback, $"Migrating v2 locker {locker.LockerId} failed!").RunAsAsync();
            await UpdateProgress(locker.LockerId, 100);
            await _lockerMigrationUiService.HandleSingleLockerMigrationFinished(locker.LockerId);

            // A local function that captures locker; the message carries the callback, and the
            // await above finishes only once the handler of QueueMigrateLegacyLocker invokes it.
            async Task ProcessCallback(Action<Core.Functional.Result<Data.Lockers.Locker>> callback)
            {
                await _mediator.Publish(new QueueMigrateLegacyLocker(locker, callback));
            }
        }

        /// <summary>
        /// Best effort: UI failures are logged as warnings and do not stop the migration.
        /// </summary>
        private async Task UpdateProgress(Guid lockerId, int progress)
        {
            try
            {
                await _lockerMigrationUiService.UpdateSingleLockerMigrationProgress(lockerId, progress);
            }
            catch (Exception e)
            {
                _logger.Warning($"Failed to update locker migration progress for locker {lockerId}", e);
            }
        }
    }
}
