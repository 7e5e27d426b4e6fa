/*
 * Declares one asynchronous operation that locks the current user's session.
 */
using System.Threading.Tasks;

namespace EvriLix.AuthenticationUI.Interfaces.UserSession
{
    public interface ISessionControlService
    {
        Task LockUser();
    }
}
