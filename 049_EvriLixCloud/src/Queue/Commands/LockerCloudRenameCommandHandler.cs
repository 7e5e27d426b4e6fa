/*
 * Renames a cloud locker remotely first and then locally. RenameCloudLocker looks the locker up by
 * id, waits while a mounted container is still in use, and sends the new name to the remote rename
 * handler through UpdateRemoteInfo. Only a successful remote rename is followed by the local
 * rename service, whose result is returned as is. Every earlier failure returns a failed Result
 * with an empty message, and a thrown exception is also logged and reported.
 */
using System.Threading.Tasks;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Messages;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Messages;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Interfaces;
using System;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.Queue.Commands.Abstract;

namespace EvriLix.Cloud.Queue.Commands
{
    internal class LockerCloudRenameCommandHandler : ILockerCloudRenameCommandHandler
    {
        private readonly ILockerLocalRenameService _lockerLocalRenameService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMounterHelper _mounterHelper;
        private readonly IMelranexLogger _logger;
        private readonly IRenameLockerHandler _renameLockerHandler;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public LockerCloudRenameCommandHandler(ILockerLocalRenameService lockerLocalRenameService,
            ITrayLockerManager trayLockerManager,
            IMounterHelper mounterHelper,
            IRenameLockerHandler renameLockerHandler,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _renameLockerHandler = renameLockerHandler;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _mounterHelper = mounterHelper;
            _trayLockerManager = trayLockerManager;
            _lockerLocalRenameService = lockerLocalRenameService;
        }

        public async Task<Result> RenameCloudLocker(Guid lockerId, string newName)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);
            // An unknown id fails right away without logging, and nothing is renamed.
            if (locker == null)
                return Result.Fail(string.Empty);

            // Only a mounted locker is checked for use; the loop polls every
            // Constants.ShortTimeoutTime and exits only once IsLockerInUse returns false.
            if (_mounterHelper.IsMounted(locker.Path, out var lockerContainer))
            {
                while (await _mounterHelper.IsLockerInUse(lockerContainer)) await Task.Delay(Constants.ShortTimeoutTime);
            }
            
            // The try covers only the remote step, so exceptions from the local rename reach the
            // caller.
            try
            {
                var updateRemoteInfoResult = await UpdateRemoteInfo(locker, newName);
                if (!updateRemoteInfoResult.Success)
                {
                    _logger.Error($"Failed to rename remote locker {locker.LockerId}, error: {updateRemoteInfoResult.Error.Details}");
                    return Result.Fail(string.Empty);
                }
             }
            catch (Exception ex)
            {
                _logger.Error($"Error while renaming remote locker {locker.LockerId}", ex);
                _ralveRiaErrorReporter.ReportError(ex);
                return Result.Fail(string.Empty);
            }
            
            // This is reached only after the remote rename succeeded, so a failed remote rename
            // leaves the local name unchanged.
            return await _lockerLocalRenameService.LocalRename(locker, newName);
        }

        private Task<RalveRiaResult> UpdateRemoteInfo(Locker locker, string newName)
        {
            var lockerNameUnextended = LockerContainerPath.Unextended(newName);
            // A null, empty or whitespace result falls back to the locker's current unextended
            // container name, so the remote side keeps the existing name.
            var name = string.IsNullOrWhiteSpace(lockerNameUnextended) ? locker.ContainerNameUnextended() : lockerNameUnextended;
            
            return _renameLockerHandler.RenameLocker(locker.LockerId, name);
        }
    }
}
