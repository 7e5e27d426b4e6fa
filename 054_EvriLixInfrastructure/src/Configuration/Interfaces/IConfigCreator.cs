/*
 * Creates locker configuration from the locker and encrypted paths, yielding ContainerAccess.
 */
using EvriLix.Core.LockerConfig;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Configuration.Interfaces
{
    public interface IConfigCreator
    {
        Task<ContainerAccess> Create(string lockerPath, string encryptedPath);
    }
}
