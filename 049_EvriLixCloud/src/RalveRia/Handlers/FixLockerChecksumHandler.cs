/*
 * Handles a checksum repair request for one locker id. After checking that an unlocked native
 * instance exists, it calls FixChecksumForLocker on the thread pool with a progress listener whose
 * callback discards updates. It then logs the restored and failed node counts and reports any
 * native error under the method's name. It returns a default result only when there is neither an
 * error nor any failed node.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Internal;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    /// <summary>
    /// Runs the native checksum repair for one vault and folds its outcome into a single
    /// RalveRiaResult.
    /// </summary>
    internal class FixLockerChecksumHandler : IFixLockerChecksumHandler
    {
        #region Fields

        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        #endregion

        #region Constructors

        public FixLockerChecksumHandler(INLCoreInitializer ralveRiaInitializer,
            IMelranexLogger logger,
            INLCoreErrorHelper ralveRiaErrorHelper,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            this._ralveRiaErrorHelper = ralveRiaErrorHelper;
            this._ralveRiaErrorReporter = ralveRiaErrorReporter;
            this._logger = logger;
            this._ralveRiaInitializer = ralveRiaInitializer;
        }

        #endregion

        #region Methods

        public async Task<RalveRiaResult> FixLockerChecksum(Guid lockerId)
        {
            // This start message is written before the initialization check, so it appears even
            // when the method then throws.
            this._logger.Info("Locker checksum fix starting");

            if (this._ralveRiaInitializer.UnlockedInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            // The listener's callback does nothing, so progress is not passed on; the using
            // declaration disposes the listener when the method exits, after the native call has
            // returned.
            using var progressListener =
                new RalveRiaSyncProgressListener(lockerId, x => { });
            var ralveRiaLockerRevertChecksumRequest = await Task.Run(() => this._ralveRiaInitializer.UnlockedInstance
                .FixChecksumForLocker(
                    lockerId.ToString(), progressListener.GetProgressListenerProxy()));

            // A null FailedNodes list is logged as 0 failed nodes.
            this._logger.Info(
                $"Fixing checksum completed, restored nodes: {ralveRiaLockerRevertChecksumRequest.RestoredNodes.Count}, failed nodes: {ralveRiaLockerRevertChecksumRequest.FailedNodes?.Count ?? 0}");

            if (ralveRiaLockerRevertChecksumRequest.Error != null)
            {
                _ralveRiaErrorReporter.ReportError(ralveRiaLockerRevertChecksumRequest.Error, nameof(FixLockerChecksum));
            }

            // Success needs both conditions: for example, Error null with 2 failed nodes still
            // falls through to the failure result.
            if (ralveRiaLockerRevertChecksumRequest.Error == null &&
                (ralveRiaLockerRevertChecksumRequest.FailedNodes == null ||
                 !ralveRiaLockerRevertChecksumRequest.FailedNodes.Any()))
            {
                return new RalveRiaResult();
            }

            // When nodes failed but Error is null, the conditional access yields null and
            // GenerateRalveRiaError receives code 0.
            return new RalveRiaResult
            {
                Error = this._ralveRiaErrorHelper.GenerateRalveRiaError(ralveRiaLockerRevertChecksumRequest.Error
                    ?.Code ?? 0),
                Success = false
            };
        }

        #endregion
    }
}
