/*
 * Contract for mounting and unmounting lockers, either by container or by path, and for marking
 * them active or checking whether they are in use. Mount reports a LockerLoadResult, and the
 * unmount calls report success as a bool. The two function properties let the caller supply
 * string-keyed asynchronous checks for clipboard items and for use by another application.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.LockerConfig;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;

namespace EvriLix.FileSystem.Mounter.Interfaces
{
    public interface IMounter
    {
        Task<LockerLoadResult> Mount(ILockerContainer lockerContainer, ContainerAccess containerAccess, bool mountRetry = false);

        Func<string, Task<bool>> IsAnyClipboardItems { get; set; }

        Func<string, Task<bool>> IsBusyInAnotherApp { get; set; }

        Task<bool> Unmount(ILockerContainer lockerContainer);

        Task<bool> ForceUnmount(ILockerContainer lockerContainer);

        Task<bool> Unmount(string path);

        Task<bool> ForceUnmount(string path);

        Task<bool> UnmountAll();

        Task UnmountAllInactive();

        void StopUnmounting();

        void SetActive(string path, bool isActive, bool deactivateLockers = false);

        Task<bool> IsLockerInUse(ILockerContainer locker);
    }
}
