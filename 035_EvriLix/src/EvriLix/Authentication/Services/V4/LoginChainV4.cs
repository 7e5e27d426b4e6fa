/*
 * Runs the post-login startup steps one at a time, awaiting each before the next begins. Any
 * exception stops the chain at the failing step, is reported as an error and then rethrown, so the
 * caller learns that login did not complete. Steps that already finished are not undone.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.Authentication.Services.V4;

/// <summary>
/// Starts sync after login: RalveRia logging, then event subscription, then the sync root, then the
/// sync engine.
/// </summary>
internal class LoginChainV4 : ILoginChain
{
    private readonly IRalveRiaSessionManager _ralveRiaSessionManager;
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IExceptionHandler<LoginChainV4> _exceptionHandler;
    private readonly ILogger<LoginChainV4> _logger;
    private readonly IRalveRiaLoggerManager _ralveRiaLoggerManager;
    private readonly ISyncEngineManager _syncEngineManager;

    public LoginChainV4(ISyncRootRegistrar syncRootRegistrar, IExceptionHandler<LoginChainV4> exceptionHandler, ILogger<LoginChainV4> logger, IRalveRiaSessionManager ralveRiaSessionManager, IRalveRiaLoggerManager ralveRiaLoggerManager, ISyncEngineManager syncEngineManager)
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
            // The logger is set up first so RalveRia output from the later steps is captured.
            _ralveRiaLoggerManager.Initialize();

            _logger.LogInformation("Subscribing to RalveRia event receiver");
            await _ralveRiaSessionManager.SubscribeToEventReceiver();

            _logger.LogInformation("Connecting to sync root");
            // With CancellationToken.None this connect cannot be cancelled from here; it runs
            // until it finishes or throws.
            await _syncRootRegistrar.Connect(CancellationToken.None);

            _logger.LogInformation("Initializing sync engine");
            await _syncEngineManager.Init();
        }
        catch (Exception ex)
        {
            // A bare throw keeps the original stack trace for the caller after the error has been
            // reported here.
            _exceptionHandler.HandleAsError(ex, "Exception in Login Chain");
            throw;
        }
    }
}
