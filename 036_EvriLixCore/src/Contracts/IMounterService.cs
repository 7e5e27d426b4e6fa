/*
 * Mounts, unmounts and queries lockers by path.
 */
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts
{
    public interface IMounterService
    {
        Task<MountResult> Mount(string path, bool isActive);

        /// <summary>
        /// MountUnsafe has the same signature as Mount, so only the implementation tells the two
        /// apart.
        /// </summary>
        Task<MountResult> MountUnsafe(string path, bool isActive);

        Task<MountResult> IsMounted(string path);

        /// <summary>
        /// Returns a plain Result rather than a MountResult.
        /// </summary>
        Task<Result> IsLockerMountable(string path);

        Task<bool> Unmount(string path);

        Task<LockerRequest> GetLockerFromPath(string path);

        Task<MountResult> GetLocker(string path);
    }
}
