/*
 * Migrates one v1 cloud locker through a fixed sequence of steps and reports progress to the UI
 * along the way. The download, remote conversion and reconciliation steps are requests published
 * through the mediator with a callback, and AsyncOperationFromCallback makes them awaitable. The
 * crypto version updates go through the configuration manager. Sync progress during the download
 * fills 0 to 60 percent, and the later steps set fixed marks of 70, 80, 90 and 100; any step that
 * throws skips the remaining steps and the finished notification.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.EventArguments;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Core.Messages;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Core.Migration;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.Migration.Helpers;

namespace EvriLix.Migration.Services
{
    public interface ILockerV1MigrationService
    {
        Task MigrateV1Locker(Data.Lockers.Locker locker);
    }
    
    public class LockerV1MigrationService : ILockerV1MigrationService
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        private const int PROGRESS_AFTER_DOWNLOAD = 60;
        private const int PROGRESS_AFTER_REMOTE_DELETE = 70;
        private const int PROGRESS_AFTER_VERSION_UPDATE = 80;
        private const int PROGRESS_AFTER_LOCAL_VERSION_UPDATE = 90;
        private const int TOTAL_PROGRESS = 100;

        private readonly IConfigurationManager _configurationManager;
        private readonly INLSyncClientManager _nLSyncClientManager;
        private readonly ILockerMigrationUiService _lockerMigrationUiService;
        private readonly IMediator _mediator;

        public LockerV1MigrationService(IConfigurationManager configurationManager,
            INLSyncClientManager nLSyncClientManager, ILockerMigrationUiService lockerMigrationUiService,
            IMediator mediator) 
        {
            _configurationManager = configurationManager;
            _nLSyncClientManager = nLSyncClientManager;
            _lockerMigrationUiService = lockerMigrationUiService;
            _mediator = mediator;
        }
        
        public async Task MigrateV1Locker(Data.Lockers.Locker locker)
        {
            await _lockerMigrationUiService.HandleSingleLockerMigrationStarted(locker.LockerId);
            
            // Subscribed only around the download and removed in finally even if the download
            // throws, so later sync progress is not mapped into migration progress; events raised
            // during the download are reported under whichever locker the event names.
            _nLSyncClientManager.SyncProgress += LockerSyncProgressChanged;
            try
            {
                await DownloadLocker(locker);
            }
            finally
            {
                _nLSyncClientManager.SyncProgress -= LockerSyncProgressChanged;
            }

            // The steps run strictly in this order, and the remote delete starts only after the
            // download has reported back through its callback.
            await DeleteRemoteLocker(locker);
            await UpdateProgress(locker.LockerId, PROGRESS_AFTER_REMOTE_DELETE);

            await UpdateCryptoVersion(locker);
            await UpdateProgress(locker.LockerId, PROGRESS_AFTER_VERSION_UPDATE);

            UpdateLocalCryptoVersion(locker);
            await UpdateProgress(locker.LockerId, PROGRESS_AFTER_LOCAL_VERSION_UPDATE);

            await SyncLockers(locker);
            await UpdateProgress(locker.LockerId, TOTAL_PROGRESS);

            await _lockerMigrationUiService.HandleSingleLockerMigrationFinished(locker.LockerId);
        }

        private async Task DownloadLocker(Data.Lockers.Locker locker)
        {
            _logger.Info($"Migration: {locker.LockerId} download started.");
            // On a failed result, the helper logs this message and fails its waiter.
            await new AsyncOperationFromCallback<Core.Functional.Result<Data.Lockers.Locker>>(
                ProcessCallback, $"Downloading v1 locker {locker.LockerId} failed.").RunAsAsync();
            _logger.Info($"Migration: locker {locker.LockerId} download finished.");
            
            async Task ProcessCallback(Action<Core.Functional.Result<Data.Lockers.Locker>> callback)
            {
                // The callback travels inside the published message, and the handler of
                // QueueSyncLockerWithCallback must invoke it for the await above to finish.
                await _mediator.Publish(new QueueSyncLockerWithCallback(locker, callback));
            }
        }
        
        private async Task DeleteRemoteLocker(Data.Lockers.Locker locker)
        {
            _logger.Info($"Migration: locker {locker.LockerId} remote delete started.");
            await new AsyncOperationFromCallback<Core.Functional.Result<Data.Lockers.Locker>>(
                ProcessCallback, $"Deleting remote v1 locker {locker.LockerId} failed.").RunAsAsync();
            _logger.Info($"Migration: locker {locker.LockerId} remote delete finished.");
            
            async Task ProcessCallback(Action<Core.Functional.Result<Data.Lockers.Locker>> callback)
            {
                // Publishes QueueConvertLocker and waits for its callback before the crypto
                // version update may begin.
                await _mediator.Publish(new QueueConvertLocker(locker, callback));
            }
        }

        private async Task UpdateCryptoVersion(Data.Lockers.Locker locker)
        {
            try
            {
                _logger.Info($"Migration: locker {locker.LockerId} crypto version update started.");
                var updateResult = await _configurationManager.UpdateCryptoVersion(locker);
                if (!updateResult.Success)
                {
                    _logger.Error($"Updating crypto version for v1 locker {locker.LockerId} failed.");
                    // The failed result becomes an exception carrying its error text; the catch
                    // below then logs a second, exception-specific line and rethrows it, so this
                    // case is logged twice.
                    throw new Exception(updateResult.Error);
                }
                _logger.Info($"Migration: locker {locker.LockerId} crypto version update finished.");
            }
            catch (Exception)
            {
                _logger.Error($"Updating crypto version for v1 locker {locker.LockerId} failed with exception.");
                throw;
            }
        }
        
        private void UpdateLocalCryptoVersion(Data.Lockers.Locker locker)
        {
            try
            {
                _logger.Info($"Migration: locker {locker.LockerId} local crypto version update started.");
                _configurationManager.UpdateLocalCryptoVersion(locker);
                _logger.Info($"Migration: locker {locker.LockerId} local crypto version update finished.");
            }
            catch (Exception)
            {
                _logger.Error($"Updating local crypto version for v1 locker {locker.LockerId} failed.");
                throw;
            }
        }

        private async Task SyncLockers(Data.Lockers.Locker locker)
        {
            _logger.Info($"Migration: sync for locker {locker.LockerId} started.");
            // Uses the non-generic Result because reconciliation reports no locker; the messages
            // name the locker, but QueueReconcile carries only the callback.
            await new AsyncOperationFromCallback<Core.Functional.Result>(
                ProcessCallback, "Reconciling lockers failed.").RunAsAsync();
            _logger.Info($"Migration: sync for locker {locker.LockerId} finished.");
            
            async Task ProcessCallback(Action<Core.Functional.Result> callback)
            {
                await _mediator.Publish(new QueueReconcile(callback));
            }
        }
        
        /// <summary>
        /// async void because it is an event handler and the event source does not await it;
        /// UpdateProgress catches its own exceptions. The mapping multiplies before the int cast: a
        /// TotalProgress of 50 gives 50 * 60 / 100 = 30, and 33 gives 19.
        /// </summary>
        private async void LockerSyncProgressChanged(object sender, NLCloudProgressEventArgs e)
        {
            // Map progress to 60% of migration progress
            await UpdateProgress(e.Locker.LockerId, (int)(e.TotalProgress * PROGRESS_AFTER_DOWNLOAD / 100));
        }
        
        /// <summary>
        /// Progress reporting is best effort: a failing UI call is logged as a warning and never
        /// stops the migration.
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
