/*
 * Sets one pin state on a batch of files in a mounted locker by handing their cloud ids to the
 * unlocked bridge instance. The locker must be mounted, because its container's decrypted path is
 * passed to the bridge along with the locker id. Bridge errors are logged and reported, then
 * converted into a RalveRiaResult.
 */
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using Bridge = ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Handlers {
    internal class FilePinStateHandler : IFilePinStateHandler {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly ILockerMountInfoService _lockerMountInfoService;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public FilePinStateHandler(INLCoreInitializer ralveRiaInitializer, ILockerMountInfoService lockerMountInfoService,
            INLCoreErrorHelper ralveRiaErrorHelper, IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter) {
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _ralveRiaInitializer = ralveRiaInitializer;
            _lockerMountInfoService = lockerMountInfoService;
        }

        public async Task<RalveRiaResult> SetFilesPinState(Locker locker, RalveRiaFileInfo[] files, Bridge.MelranexPinState pinState) {
            if (_ralveRiaInitializer.UnlockedInstance == null) {
                throw new RalveRiaNotInitializedException();
            }

            // IsMounted also yields the container, and the bridge call below needs its
            // DecryptedPath, so an unmounted locker is rejected with an exception.
            if (!_lockerMountInfoService.IsMounted(locker.Path, out var container)) {
                throw new RalveRiaOperationException(
                    "Unable to get locker content as it is not mounted.");
            }

            _logger.Debug($"[ralveria] Setting pin state of `{pinState}` on {files.Length} file(s).");
            // Files whose Id is empty are skipped, so the logged count can exceed the number of
            // ids sent; if none remain, the bridge is still called with an empty list.
            var fileIds = files
                .Where(f => !f.Id.IsEmpty())
                .Select(f => f.Id.ToString()).ToList();
            var result = await Task.Run(() =>
                _ralveRiaInitializer.UnlockedInstance.SetPinState(locker.LockerId.ToString(), container.DecryptedPath, fileIds, pinState));

            if (result.Error != null) {
                _logger.Warning($"RalveRia error while setting file pin state, error code: {result.Error.Code}, message: {result.Error.Message}");
                _ralveRiaErrorReporter.ReportError(result.Error, nameof(SetFilesPinState));
            }

            // The helper receives null when the bridge succeeded; errors come back to the caller
            // as a result value rather than an exception.
            return _ralveRiaErrorHelper.ConvertToRalveRiaResult(result.Error);
        }
    }
}
