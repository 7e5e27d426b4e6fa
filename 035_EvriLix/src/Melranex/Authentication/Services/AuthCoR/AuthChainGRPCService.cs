/*
 * Exposes the auth chain over gRPC: each IsAuthChainCompleted call runs the whole chain again,
 * including any handler side effects, and returns whether it passed as a completed task.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Extensions;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Tray.Contracts.Chain;

namespace Melranex.Authentication.Services.AuthCoR;
[Application]
public class AuthChainGrpcService : IAuthChainGrpcService
{
    private readonly IChain _chain;

    public AuthChainGrpcService(IChain chain)
    {
        _chain = chain;
    }

    public Task<bool> IsAuthChainCompleted()
    {
        return _chain.Execute().AsTask();
    }
}
