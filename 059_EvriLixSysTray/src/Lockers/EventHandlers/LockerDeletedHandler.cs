/*
 * Handles two MediatR notifications that both end in deleting a locker. An item-delete event
 * carries only an id, which is resolved through the tray locker manager; a delete instruction
 * already carries the locker. Both go through one private routine. That routine unmounts the
 * locker and mounts the next one, marks the locker Deleting in the tray, and then asks the locker
 * service to delete it.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Lockers.EventHandlers
{
    public class LockerDeletedHandler :
        INotificationHandler<LockerDeleteInstructionReceived>,
        INotificationHandler<ItemDeleteEventReceived>
    {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly ILockerService _lockerService;

        public LockerDeletedHandler(ITrayLockerManager trayLockerManager, ILockerService lockerService)
        {
            _trayLockerManager = trayLockerManager;
            _lockerService = lockerService;
        }

        public async Task Handle(ItemDeleteEventReceived notification, CancellationToken cancellationToken)
        {
            // If the id matches no managed locker and null comes back, DeleteLocker returns
            // without doing anything.
            var locker = _trayLockerManager.FindLocker(notification.DeletedItemId);

            await DeleteLocker(locker);
        }

        public async Task Handle(LockerDeleteInstructionReceived notification, CancellationToken cancellationToken)
        {
            await DeleteLocker(notification.Locker);
        }

        private async Task DeleteLocker(Locker? locker)
        {
            if (locker == null) return;

            // Both service members are checked for null before they are called, and either step is
            // skipped when it is unset. The Deleting status is set after the unmount and before
            // the delete.
            if (_lockerService.UnmountLockerAndMountNext != null)
            {
                await _lockerService.UnmountLockerAndMountNext(locker);
            }
            // This status is dropped if the tray no longer holds the locker, or if it is already
            // Deleting with the same progress.
            _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.Deleting);
            if (_lockerService.DeleteLocker != null)
            {
                await _lockerService.DeleteLocker(locker, true);
            }
        }
    }
}
