/*
 * Renames a remote locker through the native instance, which must already be unlocked. The
 * blocking native LockerRename call runs on a thread-pool thread, with the locker GUID passed as a
 * string. A returned error object is logged and reported, and the same error-helper conversion
 * builds the result whether or not an error came back.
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
using EvriLix.SystemBase.Utils;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    [AppScope(Scope.SingleInstance, true, AppUsing.Default)]
    class RenameLockerHandler : IRenameLockerHandler
    {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public RenameLockerHandler(INLCoreInitializer ralveRiaInitializer, INLCoreErrorHelper ralveRiaErrorHelper,
            IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _ralveRiaInitializer = ralveRiaInitializer;
        }

        /// <summary>
        /// Throws if the cloud instance is not unlocked; native rename errors come back as an
        /// unsuccessful RalveRiaResult.
        /// </summary>
        public async Task<RalveRiaResult> RenameLocker(Guid lockerId, string newLockerName)
        {
            if (_ralveRiaInitializer.UnlockedInstance is null)
                throw new RalveRiaNotInitializedException();

            _logger.Info($"[ralveria] Renaming remote locker `{lockerId}`.", MelranexLoggerScope.FileProtect);

            var error = await Task.Run(() =>
            {
                // The native call signals failure only through its return value; a null return
                // means there is no error object to log or report.
                return _ralveRiaInitializer.UnlockedInstance.LockerRename(lockerId.ToString(), newLockerName);
            });
            if (error != null)
            {
                _logger.Warning($"Error while renaming locker {lockerId}, error code: {error.Code}, message: {error.Message}");
                // Unlike the quota and share handlers, no method name is passed with this report.
                _ralveRiaErrorReporter.ReportError(error);
            }

            // ConvertToRalveRiaResult receives the error even when it is null, so that helper
            // alone decides success.
            return _ralveRiaErrorHelper.ConvertToRalveRiaResult(error);
        }
    }
}
