/*
 * Permanently deletes a locker's files through the unlocked core instance. Guids are turned into
 * strings for the call, and any error is mapped back into a result. After the unlock check, the
 * synchronous core call runs on the thread pool. A response without an error gives a plain result.
 * Otherwise the error is logged as a warning and translated, and the skipped node ids become the
 * failed file ids.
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
    class HardDeleteFilesHandler : IHardDeleteFilesHandler {
        readonly INLCoreInitializer _ralveRiaInitializer;
        readonly IMelranexLogger _logger;
        readonly INLCoreErrorHelper _ralveRiaErrorHelper;

        public HardDeleteFilesHandler(
            INLCoreInitializer ralveRiaInitializer,
            IMelranexLogger logger,
            INLCoreErrorHelper ralveRiaErrorHelper
        ) {
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _logger = logger;
            _ralveRiaInitializer = ralveRiaInitializer;
        }

        /// <summary>
        /// Hard deletes the specified files
        /// </summary>
        /// <param name="lockerId">Locker id</param>
        /// <param name="cloudIds">Cloud ids of the files to be hard deleted</param>
        public async Task<RalveRiaHardDeleteFilesResult> HardDeleteFiles(
            Guid lockerId,
            Guid[] cloudIds) {
            // This has to run before UnlockedInstance is read, so a locked core fails here and not
            // inside the background call.
            _ralveRiaInitializer.ThrowIfNotUnlocked();

            var response = await Task.Run(() => _ralveRiaInitializer
                .UnlockedInstance
                .HardDeleteFiles(lockerId.ToString(),
                    cloudIds.Select(x => x.ToString()).ToList()));

            if (response.Error == null) {
                return new RalveRiaHardDeleteFilesResult();
            }

            _logger.Warning(
                $"RalveRia error while hard deleting files, locker id: {lockerId}, error code: {response.Error.Code}, message: {response.Error.Message}");

            return new RalveRiaHardDeleteFilesResult {
                Error = _ralveRiaErrorHelper.GenerateRalveRiaError(response.Error.Code),
                Success = false,
                FailedFilesIds =
                    response.SkippedNodes?.SelectToArray(Guid.Parse)
            };
        }
    }
}
