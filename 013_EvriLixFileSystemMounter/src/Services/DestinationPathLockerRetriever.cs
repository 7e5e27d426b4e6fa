/*
 * Maps a path inside a mounted, decrypted locker back to its Locker. The mount info manager first
 * finds the mounted container whose decrypted path encloses the given path. The locker manager
 * then resolves that container's encrypted path to a Locker. Each failure returns null rather than
 * throwing, with a warning logged at the step that failed.
 */
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Mounter.Services
{
    [AppScope(Scope.ProcessSingleton, isChildScope: true, appUsing: AppUsing.FileSystemMounter)]
    public class DestinationPathLockerRetriever : IDestinationPathLockerRetriever
    {
        private readonly ILockerMountInfoManager _lockerMountInfoManager;
        private readonly ILockerManager _lockerManager;
        private readonly IMelranexLogger _logger;

        public DestinationPathLockerRetriever(ILockerMountInfoManager lockerMountInfoManager, ILockerManager lockerManager, IMelranexLogger logger)
        {
            _lockerMountInfoManager = lockerMountInfoManager;
            _lockerManager = lockerManager;
            _logger = logger;
        }

        public Locker GetLocker(string destinationPath)
        {
            // Null, empty or whitespace input returns null without any lookup or warning.
            if (string.IsNullOrWhiteSpace(destinationPath))
            {
                return null;
            }
            
            var mountedLockerContainer = _lockerMountInfoManager.GetLockerContainerForDestinationPath(destinationPath);
            
            if (mountedLockerContainer == null)
            {
                _logger.Warning($"Failed to retrieve mounted lockerContainer by given destination - {destinationPath}");
                return null;
            }
            
            // The lookup uses the container's own Path, not the destination path, so a locker is
            // found only if it is registered under the container's path.
            var lockerForLockerContainer = _lockerManager.FindLocker(mountedLockerContainer.Path);
            
            if (lockerForLockerContainer == null)
            {
                _logger.Warning($"Failed to retrieve locker by given locker path - {mountedLockerContainer.Path}");
                return null;
            }

            return lockerForLockerContainer;
        }
    }
}
