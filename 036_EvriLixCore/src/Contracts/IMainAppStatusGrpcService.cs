/*
 * Asks asynchronously whether the main app is locked.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IMainAppStatusGrpcService
    {
        Task<bool> IsAppLocked();
    }
}
