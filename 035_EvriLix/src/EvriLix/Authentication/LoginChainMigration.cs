/*
 * Login steps for the migration setup: initializes the RalveRia logger manager, then connects the
 * sync root. Unlike LoginChain, it does not touch the file tree version manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.Authentication;

public class LoginChainMigration : ILoginChain
{
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IExceptionHandler<LoginChainMigration> _exceptionHandler;
    private readonly ILogger<LoginChainMigration> _logger;
    private readonly IRalveRiaLoggerManager _ralveRiaLoggerManager;

    public LoginChainMigration
    (
        ISyncRootRegistrar syncRootRegistrar,
        IExceptionHandler<LoginChainMigration> exceptionHandler,
        ILogger<LoginChainMigration> logger,
        IRalveRiaLoggerManager ralveRiaLoggerManager
    )
    {
        _syncRootRegistrar = syncRootRegistrar;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _ralveRiaLoggerManager = ralveRiaLoggerManager;
    }

    public async Task Login()
    {
        try
        {
            _logger.LogInformation("Initializing RalveRia logger manager");
            // Runs before the sync root connect, so the logger manager is already initialized if
            // the connect fails.
            _ralveRiaLoggerManager.Initialize();

            _logger.LogInformation("Connecting to sync root");
            await _syncRootRegistrar.Connect (CancellationToken.None);
        }
        catch (Exception ex)
        {
            // The error is reported, then rethrown with its original stack so the caller sees the
            // failure.
            _exceptionHandler.HandleAsError(ex, "Exception in Login Chain");
            throw;
        }
    }
}
