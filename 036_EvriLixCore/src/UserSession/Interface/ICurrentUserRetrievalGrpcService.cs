/*
 * Declares one operation whose Task yields a Result<User> rather than a bare User.
 */
using System.Threading.Tasks;
using Grpc.Core;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using User = EvriLix.Core.UserSession.User;

namespace EvriLix.Core.UserSession.Interface
{
    public interface ICurrentUserRetrievalGrpcService
    {
        Task<Result<User>> GetCurrentUser();
    }
}
