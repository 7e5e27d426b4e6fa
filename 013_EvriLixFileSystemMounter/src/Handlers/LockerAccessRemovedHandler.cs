/*
 * Handles the notification that access to one of the user's own lockers was removed. It looks the
 * locker up by id, runs the helper's unmount-and-mount-next step, then deletes the locker,
 * handling one notification at a time.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.LockersShare;

namespace EvriLix.FileSystem.Mounter.Handlers
{
    public class LockerAccessRemovedHandler : INotificationHandler<OwnLockerAccessRemoved>
    {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMounterHelper _mounterHelper;
        /// <summary>
        /// This is a one-slot gate, so on this instance only one lookup-unmount-delete sequence
        /// runs at a time. The finally block releases it on every exit path, including the early
        /// return.
        /// </summary>
        private SemaphoreSlim _lockerDeleteSemaphore = new SemaphoreSlim(1, 1);

        public LockerAccessRemovedHandler(ITrayLockerManager trayLockerManager,
            IMounterHelper mounterHelper)
        {
            _trayLockerManager = trayLockerManager;
            _mounterHelper = mounterHelper;
        }

        public async Task Handle(OwnLockerAccessRemoved notification, CancellationToken token)
        {
            try
            {
                await _lockerDeleteSemaphore.WaitAsync();
                var locker = _trayLockerManager.FindLocker(notification.LockerId);

                // An unknown id ends the handler quietly, with nothing unmounted or deleted.
                if (locker == null)
                {
                    return;
                }

                // The delete runs only after the unmount call has completed. An exception from
                // either call skips the rest and goes straight to the release.
                await _mounterHelper.UnmountAndMountNext(locker);
                await _mounterHelper.DeleteLocker(locker, true);
            }
            finally
            {
                _lockerDeleteSemaphore.Release();
            }
        }
    }
}
