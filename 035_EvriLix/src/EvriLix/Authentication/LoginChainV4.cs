/*
 * Runs the login steps in a fixed order: initialize the RalveRia logger manager, subscribe the
 * session manager to its event receiver, connect the sync root, then start the sync engine. The
 * last step depends on the connection: when the sync root is still not connected after Connect,
 * Login returns normally and the engine is left unstarted. Any failure is reported through the
 * exception handler and rethrown, so the steps after the failing one do not run.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

/// <summary>
/// Processes a login call in a sequence of steps needed for the full login flow to take effect.
/// </summary>
internal class LoginChainV4 : ILoginChain
{
    private readonly IRalveRiaSessionManager _ralveRiaSessionManager;
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IExceptionHandler<LoginChainV4> _exceptionHandler;
    private readonly ILogger<LoginChainV4> _logger;
    private readonly IRalveRiaLoggerManager _ralveRiaLoggerManager;
    private readonly ISyncEngineManager _syncEngineManager;

    public LoginChainV4(ISyncRootRegistrar syncRootRegistrar,
                        IExceptionHandler<LoginChainV4> exceptionHandler,
                        ILogger<LoginChainV4> logger,
                        IRalveRiaSessionManager ralveRiaSessionManager,
                        IRalveRiaLoggerManager ralveRiaLoggerManager,
                        ISyncEngineManager syncEngineManager)
    {
        _syncRootRegistrar = syncRootRegistrar;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _ralveRiaSessionManager = ralveRiaSessionManager;
        _ralveRiaLoggerManager = ralveRiaLoggerManager;
        _syncEngineManager = syncEngineManager;
    }

    public async Task Login()
    {
        try
        {
            _logger.LogInformation("Initializing RalveRia logger manager");
            _ralveRiaLoggerManager.Initialize();

            _logger.LogInformation("Subscribing to RalveRia event receiver");
            await _ralveRiaSessionManager.SubscribeToEventReceiver();

            _logger.LogInformation("Connecting to sync root");
            // CancellationToken.None means this connect cannot be canceled from the login chain.
            await _syncRootRegistrar.Connect(CancellationToken.None);

            if (!_syncRootRegistrar.IsConnected)
            {
                _logger.LogInformation("Sync root is not created yet. The sync engine starts once it is.");
                return;
            }

            _logger.LogInformation("Initializing sync engine");
            await _syncEngineManager.Init();
        }
        catch (Exception e)
        {
            // Rethrowing after the report lets the caller see the failure as well.
            _exceptionHandler.HandleAsError(e, "Exception in Login Chain");
            throw;
        }
    }
}
