/*
 * Asynchronous contract for session events: post-unauthentication handling, starting logout, and
 * reporting a successful unlock or recovery key update.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts.Auth
{
    public interface ISessionControlGrpcService
    {
        Task ProcessPostUnauthentication();
        Task BeginLogout();
        Task NotifySuccessfulAppUnlock();
        Task NotifySuccessfulRecoveryKeyUpdate();
    }
}
