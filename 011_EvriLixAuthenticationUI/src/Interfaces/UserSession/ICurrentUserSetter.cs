/*
 * Declares an asynchronous setter that makes a given User the current user.
 */
using System.Threading.Tasks;
using EvriLix.Core.UserSession;

namespace EvriLix.AuthenticationUI.Interfaces.UserSession
{
    public interface ICurrentUserSetter
    {
        Task SetUser(User user);
    }
}
