/*
 * Connects the sync root, then initializes the file tree version manager, in that order. Any
 * exception is passed to the exception handler as an error and then rethrown, so the caller still
 * sees the failure.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;

namespace EvriLix.Authentication.Services.Chains;

public class LoginChain : ILoginChain
{
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IFileTreeVersionManager _fileTreeVersionManager;
    private readonly IExceptionHandler<LoginChain> _exceptionHandler;
    private readonly ILogger<LoginChain> _logger;

    public LoginChain(
        ISyncRootRegistrar syncRootRegistrar,
        IFileTreeVersionManager fileTreeVersionManager,
        IExceptionHandler<LoginChain> exceptionHandler,
        ILogger<LoginChain> logger)
    {
        _syncRootRegistrar = syncRootRegistrar;
        _fileTreeVersionManager = fileTreeVersionManager;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    public async Task Login()
    {
        try
        {
            _logger.LogInformation("Connecting sync root");
            await _syncRootRegistrar.Connect();

            _logger.LogInformation("Initializing file tree version manager");
            // Runs only after Connect has completed. If Connect throws, the version manager is
            // never initialized.
            _fileTreeVersionManager.Init();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Exception in Login Chain");
            // A bare throw keeps the original stack trace, so reporting the error does not hide
            // the failure from the caller.
            throw;
        }
    }
}
