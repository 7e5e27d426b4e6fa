/*
 * Declares mounting and unmounting of locker containers, by container or by path, plus checks of
 * mount state, activity and use. Callers supply two async checks from a string to a bool:
 * IsAnyClipboardItems and IsBusyInAnotherApp.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.LockerConfig;
using EvriLix.Data.Enums;

namespace EvriLix.FileSystem.Interfaces
{
    public interface IMounter
    {
        /// <summary>
        ///     Mounts locker with a specific access mode
        /// </summary>
        Task<LockerLoadResult> Mount(ILockerContainer lockerContainer, ContainerAccess containerAccess, bool mountRetry = false);

        Func<string, Task<bool>> IsAnyClipboardItems { get;  set; }

        Func<string, Task<bool>> IsBusyInAnotherApp { get; set; }

        Task<bool> Unmount(ILockerContainer lockerContainer, bool forceUnmount = false);

        Task<bool> Unmount(string path, bool forceUnmount = false);

        Task<bool> UnmountAll();

        bool IsMounted(ILockerContainer lockerContainer);

        /// <summary>
        /// Reports whether the path is mounted and hands back a locker container through the out
        /// parameter.
        /// </summary>
        bool IsMounted(string path, out ILockerContainer locker);

        Task UnmountAllInactive();

        void StopUnmounting();

        /// <summary>
        /// Marks a path active or inactive. deactivateLockers defaults to false.
        /// </summary>
        void SetActive(string path, bool isActive, bool deactivateLockers = false);

        Task<bool> IsLockerInUse(ILockerContainer locker);
    }
}
