/*
 * Runs the registered chain handlers in ascending OrderNo, for example 200 before 500, and stops
 * at the first one that returns false; with no handlers registered the chain returns true.
 */
using EvriLix.Data.Tray.Contracts.Chain;
using System.Linq;

namespace Melranex.Authentication.Services.AuthCoR;
public class AuthChain : IChain
{
    private readonly IChainHandler[] _handlers;

    public AuthChain(IChainHandler[] handlers)
    {
        _handlers = handlers
                    .OrderBy(h => h.OrderNo)
                    .ToArray();
    }

    public bool Execute()
    {
        foreach (var handler in _handlers)
            if (!handler.Handle())
                return false;

        return true;
    }
}
