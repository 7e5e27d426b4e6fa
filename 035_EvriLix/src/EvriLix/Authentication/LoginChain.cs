/*
 * Login steps for the plain setup: connects the sync root, then initializes the file tree version
 * manager. Any failure is reported before being passed on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.Authentication;

public class LoginChain : ILoginChain
{
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IFileTreeVersionManager _fileTreeVersionManager;
    private readonly IExceptionHandler<LoginChain> _exceptionHandler;
    private readonly ILogger<LoginChain> _logger;

    public LoginChain
    (
        ISyncRootRegistrar syncRootRegistrar,
        IFileTreeVersionManager fileTreeVersionManager,
        IExceptionHandler<LoginChain> exceptionHandler,
        ILogger<LoginChain> logger
    )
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
            _logger.LogInformation ("Connecting sync root");

            // Not cancellable, and it must complete before the file tree version manager is
            // initialized.
            await _syncRootRegistrar.Connect(CancellationToken.None);

            _logger.LogInformation ("Initializing file tree version manager");

            _fileTreeVersionManager.Init ();
        }
        catch (Exception ex)
        {
            // The error is reported and then rethrown, so the caller still sees the login as
            // failed.
            _exceptionHandler.HandleAsError(ex, "Exception in Login Chain");
            throw;
        }
    }
}
