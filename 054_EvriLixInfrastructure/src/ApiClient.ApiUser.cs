/*
 * Declares an asynchronous, cancellable lookup that returns a User.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.UserSession;

namespace EvriLix.Infrastructure
{
    public interface IApiUserClient
    {
        Task<User> GetUser(CancellationToken token);
    }
}
