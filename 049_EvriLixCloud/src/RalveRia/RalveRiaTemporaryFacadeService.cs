/*
 * Gives callers a single service for locker listing, remote status, sync, content and migration,
 * with each operation delegated to its own handler. Most methods return the handler's task as is,
 * so errors reach the caller in whatever form that handler reports them. The two methods marked
 * obsolete instead await the handler, convert its result to the legacy NLCloudSyncResult form, and
 * turn any exception into a failed Result after logging it. A RalveRiaGeneralException keeps its
 * error code in the failed Result, while any other exception keeps only its message.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Contracts.Cloud;
using EvriLix.Data.Tray.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Core.Communication.Models;
using EvriLix.Data;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia
{
    public class RalveRiaTemporaryFacadeService : INLCoreTemporaryFacadeService, ICloudLockerStatusService
    {
        private readonly GetLockersListHandler _getLockersListHandler;
        private readonly ISyncLockerHandler _syncLockerHandler;
        private readonly V2LockersMigrationHandler _v2LockersMigrationHandler;
        private readonly V1LockersMigrationHandler _v1LockersMigrationHandler;
        private readonly ILockerContentsHandler _lockerContentsHandler;
        private readonly LockerRemoteStatusHandler _lockerRemoteStatusHandler;
        private readonly IMelranexLogger _logger;
        private readonly IRalveRiaDataConverter _ralveRiaDataConverter;

        public RalveRiaTemporaryFacadeService(GetLockersListHandler getLockersListHandler,
            ISyncLockerHandler syncLockerHandler, V2LockersMigrationHandler v2LockersMigrationHandler,
            V1LockersMigrationHandler v1LockersMigrationHandler, ILockerContentsHandler lockerContentsHandler,
            LockerRemoteStatusHandler lockerRemoteStatusHandler, IRalveRiaDataConverter ralveRiaDataConverter,
            IMelranexLogger logger)
        {
            _ralveRiaDataConverter = ralveRiaDataConverter;
            _getLockersListHandler = getLockersListHandler;
            _syncLockerHandler = syncLockerHandler;
            _v2LockersMigrationHandler = v2LockersMigrationHandler;
            _v1LockersMigrationHandler = v1LockersMigrationHandler;
            _lockerContentsHandler = lockerContentsHandler;
            _lockerRemoteStatusHandler = lockerRemoteStatusHandler;
            _logger = logger;
        }

        /// <summary>
        /// This method is not async, so the handler's task is returned unwrapped and nothing here
        /// adds logging or error conversion; the same holds for the other pass-through methods.
        /// </summary>
        public Task<Result<Locker[]>> GetLockersList()
        {
            return _getLockersListHandler.GetLockersList();
        }
        
        public Task<Result<RalveRiaLockerRemoteStatus>> GetLockerRemoteStatus(Guid lockerId)
        {
            return _lockerRemoteStatusHandler.GetLockerRemoteStatus(lockerId);
        }
        
        /// <summary>
        /// The handler gets the whole array at once and returns one dictionary keyed by locker id.
        /// </summary>
        public Task<Result<Dictionary<Guid, RalveRiaLockerRemoteStatus>>> GetLockerRemoteStatuses(Guid[] lockerIds)
        {
            return _lockerRemoteStatusHandler.GetLockerRemoteStatuses(lockerIds);
        }

        [Obsolete("To be removed with Sync handler refactoring")]
        public async Task<Result<NLCloudSyncResult>> SyncLockerContents(Locker locker, Action<RalveRiaLockerSyncStatusReportUnit> progressCallback)
        {
            try
            {
                // The progress callback goes to the sync handler unchanged, so it receives reports
                // directly from that handler.
                var result = await _syncLockerHandler.SyncLockerContents(locker, progressCallback);
                return _ralveRiaDataConverter.ConvertSyncResultToLegacyFormat(result);
            }
            catch (RalveRiaGeneralException ralveRiaGeneralException)
            {
                // This catch must stay ahead of the general one, or the error code would be lost
                // to the Exception handler.
                _logger.Error($"Unable to sync locker contents for locker `{locker.LockerId}`.", ralveRiaGeneralException);
                // The failed Result keeps both the exception's message and its ErrorCode, so
                // callers can tell native errors apart.
                return Result.Fail<NLCloudSyncResult>(ralveRiaGeneralException.Message, ralveRiaGeneralException.ErrorCode);
            }
            catch (Exception e)
            {
                _logger.Error($"Unable to sync locker contents for locker `{locker.LockerId}`.", e);
                // Any other exception becomes a failed Result with no error code.
                return Result.Fail<NLCloudSyncResult>(e.Message);
            }
        }

        [Obsolete("To be removed with Sync handler refactoring")]
        public async Task<Result<NLCloudSyncResult>> GetLockerContent(Locker locker)
        {
            try
            {
                var result = await _lockerContentsHandler.GetLockerContent(locker);
                // Unlike the sync path, the converter also receives the name that
                // LockerContainerPath.GetUnextendedName derives from locker.Path.
                return _ralveRiaDataConverter.ConvertSyncResultToLegacyFormat(result, LockerContainerPath.GetUnextendedName(locker.Path));
            }
            catch (RalveRiaGeneralException ralveRiaGeneralException)
            {
                _logger.Error("Unable to get locker content.", ralveRiaGeneralException);
                // As in the sync method, the native error code is kept in the failed Result.
                return Result.Fail<NLCloudSyncResult>(ralveRiaGeneralException.Message, ralveRiaGeneralException.ErrorCode);
            }
            catch (Exception e)
            {
                _logger.Error("Unable to get locker content.", e);
                // The logged message does not name the locker, unlike the sync method's log
                // entries.
                return Result.Fail<NLCloudSyncResult>(e.Message);
            }
        }

        public Task<Result> MigrateV2Locker(Locker locker)
        {
            // Returned unawaited, so any exception or failure comes straight from the V2 migration
            // handler.
            return _v2LockersMigrationHandler.MigrateV2Locker(locker);
        }

        public Task<Result> MigrateV1Locker(Locker locker, string destinationPath)
        {
            // The destination path is passed to the V1 migration handler unchanged.
            return _v1LockersMigrationHandler.MigrateV1Locker(locker, destinationPath);
        }
    }
}
