using EvriLix.Core.Contracts;
using EvriLix.Data.Contracts;
using EvriLix.Core.LockerConfig;

namespace EvriLix.Core.Models
{
    /// <summary>
    /// Container with opened locker (mount xts volume to virtual drive).
    /// </summary>
    public class MountLockerWithAccessResponse
    {
        /// <summary>
        /// Pairs a locker container with the access keys and config used to open it.
        /// </summary>
        public MountLockerWithAccessResponse(ILockerContainer locker, ContainerAccess access)
        {
            Locker = locker;
            Access = access;
        }

        public ILockerContainer Locker { get; set; }

        public ContainerAccess Access { get; set; }
    }
}
