/*
 * Restores a locker's soft-deleted files through the unlocked core instance, following the same
 * flow as the hard-delete handler. It checks the unlock, runs the core call on the thread pool,
 * then returns either a plain result or a logged warning with a translated error. The ids of
 * failed nodes, read from each node's Id, become the failed file ids.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Extensions;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers {
    class RestoreSoftDeletedFilesHandler : IRestoreSoftDeletedFilesHandler {
        readonly INLCoreInitializer _ralveRiaInitializer;
        readonly IMelranexLogger _logger;
        readonly INLCoreErrorHelper _ralveRiaErrorHelper;

        public RestoreSoftDeletedFilesHandler(
            INLCoreInitializer ralveRiaInitializer,
            IMelranexLogger logger,
            INLCoreErrorHelper ralveRiaErrorHelper
        ) {
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _logger = logger;
            _ralveRiaInitializer = ralveRiaInitializer;
        }

        /// <summary>
        /// Restores the particular soft deleted files
        /// </summary>
        /// <param name="lockerId">Locker id</param>
        /// <param name="cloudIds">Cloud ids of the files to be restored</param>
        public async Task<RalveRiaRestoreFilesResult> RestoreSoftDeletedFiles(
            Guid lockerId,
            Guid[] cloudIds) {
            // The lambda below reads UnlockedInstance, so the check comes first. Failing here
            // keeps the error on the caller's thread and not inside Task.Run.
            _ralveRiaInitializer.ThrowIfNotUnlocked();

            var response = await Task.Run(() => _ralveRiaInitializer
                .UnlockedInstance
                .RestoreSoftDeletedFiles(lockerId.ToString(),
                    cloudIds.Select(x => x.ToString()).ToList(), true));

            if (response.Error == null) {
                return new RalveRiaRestoreFilesResult();
            }

            _logger.Warning(
                $"RalveRia error while restoring soft deleted files, locker id: {lockerId}, error code: {response.Error.Code}, message: {response.Error.Message}");

            return new RalveRiaRestoreFilesResult {
                Error = _ralveRiaErrorHelper.GenerateRalveRiaError(response.Error.Code),
                Success = false,
                FailedFilesIds =
                    response.FailedNodes?.SelectToArray(x => Guid.Parse(x.Id))
            };
        }
    }
}
