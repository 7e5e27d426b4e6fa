/*
 * Declares async calls to request a restart, query sync progress and exit.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface ITrayAppStatusGrpcService
    {
        Task RequestRestart();
        Task<bool> IsSyncInProgress();
        Task ExitApp();
    }
}
