/*
 * Deletes a locker on the remote service, then removes it from the local locker manager.
 * DeleteLocker sends the remote delete through WithRetry, which repeats the call after a fixed
 * delay until it succeeds or runs out of attempts. The locker is removed locally only when the
 * remote delete succeeds. A failed or throwing delete leaves local state untouched and returns a
 * failed Result carrying the localized delete error string.
 */
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.Queue.Commands.Abstract;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using System;
using System.Threading.Tasks;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.Queue.Commands
{
    internal class LockerDeleteCommandHandler : ILockerDeleteCommandHandler
    {
        /// <summary>
        /// Caps the loop in WithRetry. With 3, the action runs at most three times, and a delay
        /// follows every failed attempt, including the last one.
        /// </summary>
        private const int MAX_RETRY_COUNT = 3;
        private readonly ILockerManager _lockerManager;
        private readonly IMelranexLogger _logger;
        private readonly IDeleteLockerHandler _lockerDeleteHandler;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;
        
        public LockerDeleteCommandHandler(IDeleteLockerHandler lockerDeleteHandler, ILockerManager lockerManager, IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _lockerDeleteHandler = lockerDeleteHandler;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _lockerManager = lockerManager;
        }

        public async Task<Result> DeleteLocker(Locker locker)
        {
            try
            {
                // Only the locker id reaches the remote handler. An exception from any attempt
                // leaves WithRetry at once, with no further retries, and lands in the catch below.
                RalveRiaResult deleteResult = await WithRetry(() => _lockerDeleteHandler.DeleteLocker(locker.LockerId));
                if (!deleteResult.Success)
                {
                    _logger.Error($"Failed to delete locker from ralveria: {deleteResult.Error}");
                    return Result.Fail(Strings.CloudSystrayServiceDeleteLockerError);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to delete Locker", e);
                _ralveRiaErrorReporter.ReportError(e);
                return Result.Fail(Strings.CloudSystrayServiceDeleteLockerError);
            }

            // Runs only after a successful remote delete, so a failed or throwing delete keeps the
            // locker in the local manager.
            _lockerManager.RemoveLocker(locker);
            return Result.Ok();
        }
        
        private async Task<RalveRiaResult> WithRetry(Func<Task<RalveRiaResult>> action)
        {
            int attempt = 0;
            RalveRiaResult deleteResult;

            do
            {
                deleteResult = await action();
                if (deleteResult.Success)
                {
                    return deleteResult;
                }
                
                // The delay runs before the attempt counter is checked, so the caller also waits
                // after the final failed attempt.
                await Task.Delay(Constants.DeleteLockerAttemptDelay);
                attempt++;
            }
            while (!deleteResult.Success && attempt < MAX_RETRY_COUNT);
            
            return deleteResult;
        }
    }
}
