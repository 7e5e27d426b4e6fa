/*
 * Fetches the unlocked core's locker list on a thread-pool thread and converts each entry into a
 * Locker owned by the current user. GetLockersList fails early when no unlocked instance exists.
 * It reports any error the core returns and lets ToResult combine that error with the converted
 * list. Exceptions are logged to both the application logger and the core logger, reported, and
 * returned as failed Results. Only RalveRiaGeneralException keeps its error code in that Result.
 */
using System;
using System.Threading.Tasks;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    public class GetLockersListHandler
    {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly INLCoreLoggerInitializer _ralveRiaLoggerInitializer;
        private readonly ICurrentUser _currentUser;
        private readonly IMelranexLogger _logger;
        private readonly IRalveRiaDataConverter _ralveRiaDataConverter;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public GetLockersListHandler(INLCoreInitializer ralveRiaInitializer, INLCoreLoggerInitializer ralveRiaLoggerInitializer, ICurrentUser currentUser, IRalveRiaDataConverter ralveRiaDataConverter, IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _ralveRiaDataConverter = ralveRiaDataConverter;
            _ralveRiaInitializer = ralveRiaInitializer;
            _ralveRiaLoggerInitializer = ralveRiaLoggerInitializer;
            _currentUser = currentUser;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        public async Task<Result<Locker[]>> GetLockersList()
        {
            // Without an unlocked instance nothing is called and the fixed message is returned as
            // a failure.
            if (_ralveRiaInitializer.UnlockedInstance is null)
            {
                return Result.Fail<Locker[]>("Cloud not initialized");
            }

            try
            {
                _logger.Debug("[ralveria] Retrieving list of lockers.");
                // Task.Run moves the core call onto a thread-pool thread so the caller's thread
                // only awaits it.
                var ralveRiaResult = await Task.Run(_ralveRiaInitializer.UnlockedInstance.LockerList);

                if (ralveRiaResult.Error is not null)
                {
                    // Reporting does not stop the flow; ToResult below still decides the outcome
                    // from the same error.
                    _ralveRiaErrorReporter.ReportError(ralveRiaResult.Error, nameof(GetLockersList));
                }

                // ConvertLockersList runs even when Error is set, because the argument is
                // evaluated before ToResult chooses success or failure.
                return ralveRiaResult.Error.ToResult(ConvertLockersList(ralveRiaResult));
            }
            catch (RalveRiaGeneralException 
            e)
            {
                _logger.Error("Unable to get lockers list.", e);
                _ralveRiaLoggerInitializer.GetLogger().Error("Unable to get lockers list.", e);
                _ralveRiaErrorReporter.ReportError(e);
                // This catch comes first so the exception's ErrorCode reaches the failed Result;
                // the generic catch below has no code to pass.
                return Result.Fail<Locker[]>(e.Message, e.ErrorCode);
            }
            catch (Exception e)
            {
                _logger.Error("Unable to get lockers list.", e);
                _ralveRiaLoggerInitializer.GetLogger().Error("Unable to get lockers list.", e);
                _ralveRiaErrorReporter.ReportError(e);
                return Result.Fail<Locker[]>(e.Message);
            }
        }

        private Locker[] ConvertLockersList(LockersList lockersList)
        {
            // A null Lockers collection yields null rather than an empty array.
            return lockersList.Lockers?.SelectToArray(ConvertLockerInfo);
        }

        private Locker ConvertLockerInfo(LockerInfo lockerInfo)
        {
            // Guid.Parse and DateTime.Parse throw on a malformed ItemId or LastUsedAt, and that
            // exception reaches GetLockersList's generic catch, failing the whole list.
            // RemoteLocker picks the type, while isShared and isNotAccessible are always false
            // here.
            return new Locker(
                lockerId: Guid.Parse(lockerInfo.Properties.ItemId),
                type: lockerInfo.Properties.RemoteLocker ? LockerType.RemoteLocker : LockerType.EvriLix,
                path: LockerContainerPath.Extended(lockerInfo.Properties.Name),
                lastAccessed: DateTime.Parse(lockerInfo.VaultsItem.LastUsedAt),
                userId: _currentUser.User.Id,
                cloudCryptoVersion: lockerInfo.Properties.CryptoVersion,
                permission: _ralveRiaDataConverter.ConvertRoleToAclEnum(lockerInfo.Role),
                isShared: false,
                isNotAccessible: false); 
        }
    }
}
