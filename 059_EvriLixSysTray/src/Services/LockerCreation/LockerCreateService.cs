/*
 * Creates lockers for IPC callers in two steps: the core service creates the local or cloud
 * locker, then the converted locker is restored into a container with its keys. A core error stops
 * the flow and puts its details in the message; otherwise the restore result decides success. Any
 * exception along the way is logged and turned into a fixed failure message, so callers get a
 * failed Result rather than an exception.
 */
using System;
using System.Threading.Tasks;

using Melranex.Communication.Ipc.Annotations;

using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileSystem.Shared.LockerCreation;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils.Interfaces;

namespace EvriLix.SysTray.Services.LockerCreation {
    public class LockerCreateService : IGrpcService<ILockerCreateService>, ILockerCreateService {
        private readonly ILockerContainerCreator _lockerContainerCreator;
        private readonly IMelranexLogger _logger;
        private readonly IFileSystemHelper _fileSystemHelper;
        private readonly ILockerInfoParser _lockerInfoParser;
        private readonly INLCoreCreateLockerService _ralveRiaCreateLockerService;

        public LockerCreateService(ILockerContainerCreator lockerContainerCreator,
                                   INLCoreCreateLockerService ralveRiaCreateLockerService,
                                   IFileSystemHelper fileSystemHelper,
                                   ILockerInfoParser lockerInfoParser,
                                   IMelranexLogger logger) {
            _ralveRiaCreateLockerService = ralveRiaCreateLockerService;
            _lockerInfoParser = lockerInfoParser;
            _fileSystemHelper = fileSystemHelper;
            _logger = logger;
            _lockerContainerCreator = lockerContainerCreator;
        }

        public async Task<Result<LockerCreateResult>> CreateLocalLocker(string lockerPath) {
            try {
                var ralveRiaResult = await _ralveRiaCreateLockerService.CreateLocalLocker(lockerPath);
                // A non-null core error ends the call before any conversion or restore.
                if (ralveRiaResult.Error is not null) {
                    return GetFailedResult(ralveRiaResult);
                }

                var createdLocker = _lockerInfoParser.ConvertLockerInfo(ralveRiaResult);
                // Restore receives the locker and the container keys parsed from the same core
                // result.
                var restoreResult = await _lockerContainerCreator.Restore(createdLocker.Locker, createdLocker.ContainerKeys);

                // On restore failure the result still carries restoreResult.Value. Its message is
                // the FailedCreateLocker format filled with the restore error, unlike the fixed
                // FailedToCreateLocker text used for exceptions.
                return restoreResult.Success ? Result.Ok(restoreResult.Value) : Result.Fail<LockerCreateResult>(string.Format(Strings.FailedCreateLocker, restoreResult.Error), restoreResult.Value);
            } catch (Exception e) {
                // Exceptions from the core call, the parsing or the restore all end here; the
                // exception is logged but not returned to the caller.
                _logger.Error("Failed to create local locker", e);
                return Result.Fail<LockerCreateResult>(Strings.FailedToCreateLocker);
            }
        }

        public async Task<Result<LockerCreateResult>> CreateCloudLocker(string lockerName) {
            try {
                var ralveRiaResult = await _ralveRiaCreateLockerService.CreateCloudLocker(lockerName);
                if (ralveRiaResult.Error is not null) {
                    return GetFailedResult(ralveRiaResult);
                }

                var createdLocker = _lockerInfoParser.ConvertLockerInfo(ralveRiaResult);
                // Only cloud lockers get this step: the parent directory of the locker path is
                // created as a hidden directory before the restore runs.
                _fileSystemHelper.CreateHiddenDirectory(IO.GetDirectoryName(createdLocker.Locker.Path));

                var restoreResult = await _lockerContainerCreator.Restore(createdLocker.Locker, createdLocker.ContainerKeys);

                return restoreResult.Success ? Result.Ok(restoreResult.Value) : Result.Fail<LockerCreateResult>(string.Format(Strings.FailedCreateLocker, restoreResult.Error), restoreResult.Value);
            } catch (Exception e) {
                _logger.Error("Failed to create cloud locker", e);
                return Result.Fail<LockerCreateResult>(Strings.FailedToCreateLocker);
            }
        }

        /// <summary>
        /// Uses the core error details in the message; ralveRiaResult.Error must not be null here.
        /// </summary>
        private Result<LockerCreateResult> GetFailedResult(RalveRiaCreateLockerResult ralveRiaResult) {
            return Result.Fail<LockerCreateResult>(string.Format(Strings.FailedCreateLocker, ralveRiaResult.Error.Details));
        }
    }
}
