/*
 * Forces the bridge to revert chosen files in a mounted locker. Incoming paths are rebased onto
 * the container's decrypted path. They are then sent with the locker id to the unlocked bridge
 * instance on a thread-pool thread. Any returned error is logged, reported and converted into a
 * RalveRiaResult.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;

namespace EvriLix.Cloud.RalveRia.Handlers {
    internal class ReadOnlyLockerHandler : IReadOnlyLockerHandler {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly ILockerMountInfoService _lockerMountInfoService;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public ReadOnlyLockerHandler(INLCoreInitializer ralveRiaInitializer, ILockerMountInfoService lockerMountInfoService,
            INLCoreErrorHelper ralveRiaErrorHelper, IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter) {
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _ralveRiaInitializer = ralveRiaInitializer;
            _lockerMountInfoService = lockerMountInfoService;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        public async Task<RalveRiaResult> ForceRevertFiles(Locker locker, string[] filePaths) {
            if (_ralveRiaInitializer.UnlockedInstance == null) {
                throw new RalveRiaNotInitializedException();
            }

            // Throws rather than returning a failure when the bridge is not unlocked or the locker
            // is not mounted; the mount lookup supplies the container whose decrypted path roots
            // the relative paths.
            if (!_lockerMountInfoService.IsMounted(locker.Path, out var container)) {
                throw new RalveRiaOperationException(
                    "Unable to get force revert read-only locker as it is not mounted.");
            }
            _logger.Debug($"[ralveria] Reverting {filePaths.Length} file(s) ion read-only locker `{locker.LockerId}`.");
            // The bridge receives paths relative to the decrypted mount root, computed by
            // SystemBase.IO.GetRelativePath from the paths the caller passed.
            var relativePaths = ConvertToRelativePaths(filePaths, container.DecryptedPath);
            var result = await Task.Run(() =>
                _ralveRiaInitializer.UnlockedInstance.ForceRevertFiles(locker.LockerId.ToString(), container.DecryptedPath, relativePaths));
            if (result.Error != null) {
                _logger.Warning($"RalveRia error while doing force revert, error code: {result.Error.Code}, message: {result.Error.Message}");
                _ralveRiaErrorReporter.ReportError(result.Error, nameof(ForceRevertFiles));
            }
            
            // The helper receives null when the bridge reported no error.
            return _ralveRiaErrorHelper.ConvertToRalveRiaResult(result.Error);
        }

        /// <summary>
        /// Keeps input order, one output path per input path; an empty array gives an empty list.
        /// </summary>
        private static List<string> ConvertToRelativePaths(string[] paths, string rootPath) {
            return paths.Select(path => SystemBase.IO.GetRelativePath(rootPath, path)).ToList();
        }
        
    }
}
