using EvriLix.Data.Tray.Events.Lockers;

namespace EvriLix.FileSystem.Mounter.Services
{
    public partial class LockerMountInfoManager
    {
        /// <summary>
        /// Tells the app that the locker container at <paramref name="path"/> is mounted at <paramref name="decryptedPath"/>;
        /// a path that no known locker has is only logged.
        /// </summary>
        private void PublishLockerMountedEvent(string path, string decryptedPath)
        {
            var locker = _trayLockerManager.FindLocker(path);
            if (locker == null)
            {
                _logger.Warning($"No locker for the mounted container `{path}`");
                return;
            }

            _mediator.Publish(new LockerMounted(locker.LockerId, decryptedPath));
        }

        private void PublishLockerActivatedEvent(string path, string decryptedPath)
        {
            _mediator.Publish(new LockerActivated(path, decryptedPath));
        }
    }
}
