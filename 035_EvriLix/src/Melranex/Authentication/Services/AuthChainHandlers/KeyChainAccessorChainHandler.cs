/*
 * Chain step that passes only when the key chain manager already holds a key chain; otherwise it
 * starts retrieving the active key chain, or creation when none exists, and returns false so the
 * chain stops here.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Data.Tray.Contracts.KeyChain;

namespace Melranex.Authentication.Services.AuthChainHandlers;
public class KeyChainAccessorChainHandler : IChainHandler
{
    private readonly IKeyChainManager _keyChainManager;
    private readonly IKeyChainRetrieveService _keyChainRetrieverService;

    public KeyChainAccessorChainHandler(IKeyChainManager keyChainManager, IKeyChainRetrieveService keyChainRetrieveService)
    {
        _keyChainManager = keyChainManager;
        _keyChainRetrieverService = keyChainRetrieveService;
    }

    public int OrderNo => 200;

    public bool Handle()
    {
        if (_keyChainManager.IsKeyChainSet())
            return true;

        _keyChainRetrieverService.RetrieveKeyChainOrStartCreation();

        return false;
    }
}
