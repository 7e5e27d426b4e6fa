using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Core.Models;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Contracts.FileSystem
{
    /// <summary>
    /// The tray's mount operations on lockers (Helpers/MounterHelper): mounting, unmounting, deleting, and
    /// the request to open a locker in the main app.
    /// </summary>
    public interface IMounterHelper
    {
        event EventHandler<OpenLockerWithSourceRequest> OpenLocker;

        bool IsMounted(string path, out ILockerContainer locker);

        Task<bool> Unmount(ILockerContainer locker);

        Task<bool> Unmount(string path);

        Task<bool> Unmount(Guid lockerId);

        Task<bool> ForceUnmount(ILockerContainer locker);

        Task<bool> ForceUnmount(string path);

        Task<bool> ForceUnmount(Guid lockerId);

        void ForceUnmountAll();

        Task<Result<ILockerContainer>> GetLockerContainer(Locker locker);

        Task<LockerLoadResult> MountLocker(ILockerContainer lockerContainer, bool sendConfigData = false);

        Task<string> MountLocker(string path);

        Task<LockerLoadResult> UnsafeMountLocker(ILockerContainer lockerContainer);

        void UnmountInactive();

        Task<Locker> GetLockerFromLockerPath(string containerPath);

        Task<Result> CheckMountability(ILockerContainer lockerContainer);

        Task<bool> DeleteLocker(Locker locker, bool removeFromLockers = true);

        Task<Result> UnmountAndMountNext(Locker locker);

        Task<bool> IsLockerInUse(ILockerContainer lockerContainer);
    }
}
