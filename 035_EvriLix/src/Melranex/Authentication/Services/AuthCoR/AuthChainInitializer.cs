/*
 * Singleton tray initializer that runs the auth chain once after creation so authentication starts
 * at launch; the chain's result is not used, and the task completes when Execute returns.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.SystemBase.Utils;

namespace Melranex.Authentication.Services.AuthCoR;

[AppScope(Scope.Singleton, true, AppUsing.Tray)]
public class AuthChainInitializer : IRequireInitAfterCreate
{
    private readonly IChain _authChain;

    public AuthChainInitializer(IChain authChain)
    {
        _authChain = authChain;
    }
    
    public Task Start(CancellationToken ct)
    {
        _authChain.Execute();
        return Task.CompletedTask;
    }
}
