/*
 * Another ILoginChain implementation: it prepares the RalveRia logger manager and connects the
 * sync root. A failure in either step is reported through the exception handler as an error and
 * then rethrown unchanged.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.Authentication.Services.Chains;

/// <summary>
/// This login variant initialises the RalveRia logger before connecting the sync root. It never
/// touches the file tree version manager.
/// </summary>
public class LoginChainMigration : ILoginChain
{
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IExceptionHandler<LoginChainMigration> _exceptionHandler;
    private readonly ILogger<LoginChainMigration> _logger;
    private readonly IRalveRiaLoggerManager _ralveRiaLoggerManager;

    public LoginChainMigration(
        ISyncRootRegistrar syncRootRegistrar,
        IExceptionHandler<LoginChainMigration> exceptionHandler,
        ILogger<LoginChainMigration> logger,
        IRalveRiaLoggerManager ralveRiaLoggerManager)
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
            // Initialize is synchronous, so the logger manager is ready before Connect is awaited.
            // If Initialize throws, Connect never runs.
            _ralveRiaLoggerManager.Initialize();

            _logger.LogInformation("Connecting to sync root");
            await _syncRootRegistrar.Connect();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Exception in Login Chain");
            // Rethrown with the original stack trace after handling, so the caller still receives
            // the exception.
            throw;
        }
    }
}
