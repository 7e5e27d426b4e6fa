/*
 * Opens an existing container configuration for a locker, given the container and encrypted paths.
 */
using EvriLix.Core.LockerConfig;
using EvriLix.Data.Lockers;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Configuration.Interfaces
{
    public interface IConfigReader
    {
        Task<ContainerAccessResult> Open(string containerPath, string encryptedPath, Locker locker);
    }
}
