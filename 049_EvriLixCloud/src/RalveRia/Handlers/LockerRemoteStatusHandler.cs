/*
 * Asks the authenticated bridge instance whether lockers are stored remotely and reports each one
 * as Remote or LocalOnly. Both public methods wrap the answer in a Result instead of throwing. A
 * missing authenticated instance, a bridge error state or any exception becomes a failed Result.
 * Exceptions are written both to the application logger and to the bridge-side logger obtained
 * from the logger initializer, and a RalveRiaGeneralException also passes its ErrorCode into the
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Enums;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using Bridge = ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Handlers {
    public class LockerRemoteStatusHandler {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly INLCoreLoggerInitializer _ralveRiaLoggerInitializer;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public LockerRemoteStatusHandler(INLCoreInitializer ralveRiaInitializer, INLCoreLoggerInitializer ralveRiaLoggerInitializer, IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter) {
            _ralveRiaInitializer = ralveRiaInitializer;
            _ralveRiaLoggerInitializer = ralveRiaLoggerInitializer;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        public async Task<Result<RalveRiaLockerRemoteStatus>> GetLockerRemoteStatus(Guid lockerId) {
            // Unlike the locker handlers, which need the unlocked instance and throw, this needs
            // the authenticated instance and returns a failure.
            if (_ralveRiaInitializer.AuthenticatedInstance == null) {
                return Result.Fail<RalveRiaLockerRemoteStatus>("Cloud not initialized");
            }

            try {
                _logger.Debug($"[ralveria] Checking locker's `{lockerId}` remote status.");

                var result = await Task.Run(() =>
                    _ralveRiaInitializer.AuthenticatedInstance.AreLockersRemote(new List<string> {lockerId.ToString()}));

                if (result.Error.IsErrorState()) {
                    _ralveRiaErrorReporter.ReportError(result.Error, nameof(GetLockerRemoteStatus));
                    return result.Error.ToResult<RalveRiaLockerRemoteStatus>();
                }

                return Result.Ok(result.Lockers.First().Remote ? RalveRiaLockerRemoteStatus.Remote : RalveRiaLockerRemoteStatus.LocalOnly);
            } catch (RalveRiaGeneralException exception) {
                _logger.Error($"Unable to get remote status for locker `{lockerId}`.", exception);
                _ralveRiaLoggerInitializer.GetLogger()
                    .Error($"Unable to get remote status for locker `{lockerId}`.", exception);
                _ralveRiaErrorReporter.ReportError(exception);

                return Result.Fail<RalveRiaLockerRemoteStatus>(exception.Message, exception.ErrorCode);
            } catch (Exception exception) {
                _logger.Error($"Unable to get remote status for locker `{lockerId}`.", exception);
                _ralveRiaLoggerInitializer.GetLogger()
                    .Error($"Unable to get remote status for locker `{lockerId}`.", exception);
                _ralveRiaErrorReporter.ReportError(exception);

                return Result.Fail<RalveRiaLockerRemoteStatus>(exception.Message);
            }
        }
        
        /// <summary>
        /// Batch form: one bridge call for all ids, returned as a dictionary keyed by locker id. An
        /// empty array still calls the bridge, with an empty list. Unlike the single form, bridge
        /// errors and exceptions here are not sent to the error reporter.
        /// </summary>
        public async Task<Result<Dictionary<Guid, RalveRiaLockerRemoteStatus>>> GetLockerRemoteStatuses(Guid[] lockerIds) {
            if (_ralveRiaInitializer.AuthenticatedInstance == null) {
                return Result.Fail<Dictionary<Guid, RalveRiaLockerRemoteStatus>>("Cloud not initialized");
            }

            try {
                var result = await Task.Run(() =>
                    _ralveRiaInitializer.AuthenticatedInstance
                        .AreLockersRemote(lockerIds.Select(i => i.ToString()).ToList()));

                if (result.Error.IsErrorState()) {
                    return result.Error.ToResult<Dictionary<Guid, RalveRiaLockerRemoteStatus>>();
                }

                return Result.Ok(ConvertLockerStatusListToDictionary(result.Lockers));
            } catch (RalveRiaGeneralException exception) {
                _logger.Error($"Unable to get remote status for lockers `{string.Join(",", lockerIds)}`.", exception);
                _ralveRiaLoggerInitializer.GetLogger()
                    .Error($"Unable to get remote status for lockers `{string.Join(",", lockerIds)}`.", exception);

                return Result.Fail<Dictionary<Guid, RalveRiaLockerRemoteStatus>>(exception.Message, exception.ErrorCode);
            } catch (Exception exception) {
                _logger.Error($"Unable to get remote status for lockers `{string.Join(",", lockerIds)}`.", exception);
                _ralveRiaLoggerInitializer.GetLogger()
                    .Error($"Unable to get remote status for lockers `{string.Join(",", lockerIds)}`.", exception);

                return Result.Fail<Dictionary<Guid, RalveRiaLockerRemoteStatus>>(exception.Message);
            }
        }
        
        /// <summary>
        /// Parses each response LockerId back to a Guid; for example, entries (A, remote) and (B,
        /// not remote) give {A: Remote, B: LocalOnly}. A duplicate id makes ToDictionary throw and
        /// a malformed id makes Guid.Parse throw, and both end in the caller's catch blocks.
        /// </summary>
        private static Dictionary<Guid, RalveRiaLockerRemoteStatus>
            ConvertLockerStatusListToDictionary(List<Bridge.LockersRemoteRes> lockers) {
            return lockers.ToDictionary(l => Guid.Parse(l.LockerId),
                l => l.Remote ? RalveRiaLockerRemoteStatus.Remote : RalveRiaLockerRemoteStatus.LocalOnly);
        }
    }
}
