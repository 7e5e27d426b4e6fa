/*
 * Declares one Task operation that takes a user and returns nothing.
 */
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Melranex.Communication.Ipc.AutoFac;
using User = EvriLix.Core.UserSession.User;

namespace EvriLix.Core.UserSession.Interface
{
    public interface ICurrentUserGrpcService
    {
        Task SetUser(User user);
    }
}
