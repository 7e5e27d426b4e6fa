/*
 * Deletes a cloud locker through the unlocked bridge instance held by the initializer. The call
 * requires that instance to exist and runs the blocking bridge delete on a thread-pool thread. It
 * then logs and reports any error before turning it into a RalveRiaResult through the error
 * helper.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using Bridge = ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Handlers {
    internal class DeleteLockerHandler : IDeleteLockerHandler {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public DeleteLockerHandler(INLCoreInitializer ralveRiaInitializer, INLCoreErrorHelper ralveRiaErrorHelper,
            IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter) {
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _ralveRiaInitializer = ralveRiaInitializer;
        }
     
        public async Task<RalveRiaResult> DeleteLocker(Guid lockerId) {
            // Precondition: the bridge must be unlocked, otherwise this throws rather than
            // returning a failed result.
            if (_ralveRiaInitializer.UnlockedInstance == null) {
                throw new RalveRiaNotInitializedException();
            }
             _logger.Info($"[ralveria] Deleting cloud locker `{lockerId}`.");

            // LockerDelete returns an error object, with null meaning success; Task.Run keeps the
            // synchronous bridge call off the caller's thread.
            var err = await Task.Run(() => _ralveRiaInitializer.UnlockedInstance.LockerDelete(lockerId.ToString()));

            if (err != null) {
                _logger.Warning($"RalveRia error while deleting locker {lockerId}, code: {err.Code}, message: {err.Message}");
                _ralveRiaErrorReporter.ReportError(err, nameof(DeleteLocker));
            }

            // Also called on success, so in that case the helper receives null and builds the
            // result from it.
            return _ralveRiaErrorHelper.ConvertToRalveRiaResult(err);
        }
    }
}
