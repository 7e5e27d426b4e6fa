/*
 * Renames a locker locally, either from a direct call or when a LockerLocalRenameRequired
 * notification arrives with a locker id and a new name. A mounted locker is unmounted first, then
 * ITrayLockerManager.RenameLocker runs and a success event goes to analytics. Exceptions from the
 * rename are logged and returned as a failed Result carrying the exception message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.LockerRename {
    [AppScope(lifetimeScope: true, appUsing: AppUsing.SysTray)]
    public class LockerLocalRenameService : ILockerLocalRenameService, INotificationHandler<LockerLocalRenameRequired> {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMounterHelper _mounterHelper;
        private readonly ILockerEventsWrapper _lockerEventsWrapper;
        private readonly IMelranexLogger _logger;

        public LockerLocalRenameService(ITrayLockerManager trayLockerManager, IMounterHelper mounterHelper, ILockerEventsWrapper lockerEventsWrapper, IMelranexLogger logger) {
            _logger = logger;
            _lockerEventsWrapper = lockerEventsWrapper;
            _mounterHelper = mounterHelper;
            _trayLockerManager = trayLockerManager;
        }

        public async Task<Result> LocalRename(Locker locker, string newName) {
            if (_mounterHelper.IsMounted(locker.Path, out ILockerContainer lockerContainer)) {
                // Unmounting sits outside the try, so an exception from it reaches the caller
                // instead of becoming a failed Result.
                await Unmount(lockerContainer);
            }

            try {
                await _trayLockerManager.RenameLocker(locker, newName);
                // Analytics is sent only after RenameLocker returned without throwing.
                _lockerEventsWrapper.SendLockerRenameSuccessToAnalytics(locker);
            } catch (Exception ex) {
                _logger.Error($"Failed to rename locker {locker.LockerId} locally", ex);
                return Result.Fail(ex.Message);
            }

            return Result.Ok();
        }

        private async Task Unmount(ILockerContainer locker) {
            if (!await _mounterHelper.Unmount(locker)) {
                // A failed unmount is retried once after two seconds, and awaited, before the rename starts.
                await Task.Delay(TimeSpan.FromSeconds(2));
                // The outcome of this second attempt is not checked, so the rename goes ahead
                // either way.
                await _mounterHelper.Unmount(locker);
            }
        }

        public async Task Handle(LockerLocalRenameRequired notification, CancellationToken cancellationToken) {
            var locker = _trayLockerManager.FindLocker(notification.LockerId);
            // The handler ignores LocalRename's Result, so a failed rename shows up only in the
            // log.
            await LocalRename(locker, notification.NewName);
        }
    }
}
