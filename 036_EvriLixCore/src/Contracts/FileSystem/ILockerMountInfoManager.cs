/*
 * Extends the IsMounted queries with calls that mark lockers mounted or unmounted, by container,
 * by path or all at once. It also lists mounted lockers, finds a container for a destination path
 * or the inactive one, and sets an active flag per path.
 */
using EvriLix.Data.Contracts;

namespace EvriLix.Core.Contracts.FileSystem
{
    public interface ILockerMountInfoManager : ILockerMountInfoService
    {
        void MarkLockerMounted(ILockerContainer lockerContainer);
        void MarkLockerUnmounted(ILockerContainer lockerContainer);
        void MarkLockerUnmounted(string path);
        void MarkAllLockersUnmounted();
        ILockerContainer[] GetMountedLockers();
        ILockerContainer[] GetMountedLockersByPath(string path);
        ILockerContainer GetLockerContainerForDestinationPath(string pathInDestination);
        ILockerContainer GetInactive();
        void SetActive(string path, bool isActive, bool deactivateLockers);
        void SetActive(string path, bool isActive);
    }
}
