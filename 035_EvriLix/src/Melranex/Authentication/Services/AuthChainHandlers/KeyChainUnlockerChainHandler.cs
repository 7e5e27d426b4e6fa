using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Data.Tray.Contracts.Grpc;
using EvriLix.Data.Tray.Contracts.KeyChain;

namespace Melranex.Authentication.Services.AuthChainHandlers;
/// <summary>
/// Auth step with order 500, so it runs only after the keychain accessor step at 200 has passed.
/// </summary>
public class KeyChainUnlockerChainHandler : IChainHandler
{
    private readonly IKeyChainManager _keyChainManager;
    private readonly IAuthScreenActivatorGrpcService _authScreenActivator;
    private readonly IGrpcRequestTrayWrapper _grpcRequestTrayWrapper;

    public KeyChainUnlockerChainHandler(IKeyChainManager keyChainManager, 
        IAuthScreenActivatorGrpcService authScreenActivator, 
        IGrpcRequestTrayWrapper grpcRequestTrayWrapper)
    {
        _keyChainManager = keyChainManager;
        _authScreenActivator = authScreenActivator;
        _grpcRequestTrayWrapper = grpcRequestTrayWrapper;
    }

    public int OrderNo => 500;

    /// <summary>
    /// Passes once the key chain is unlocked; otherwise the main app is asked for the master password
    /// and the chain stops until it runs again.
    /// </summary>
    public bool Handle()
    {
        if (_keyChainManager.IsKeyChainSecretSet())
            return true;

        _grpcRequestTrayWrapper.RunInBackground(_authScreenActivator.ActivateEnterMasterPasswordScreen);

        return false;
    }
}
