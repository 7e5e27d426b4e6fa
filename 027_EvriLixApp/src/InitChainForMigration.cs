/*
 * Runs the startup sequence used while the app is in migration mode. Once the resolver confirms no
 * restart is needed, it sets the app state to SYNC_MIGRATING, tries to load the file tree, starts
 * the file watchers and then hands control to the migration service. A failed tree load is
 * reported to the user but does not stop the chain, and no InitChainFinishedMessage is published
 * here.
 */
using Microsoft.Extensions.Logging;
using EvriLix.FileTreeModule;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.App;

public class InitChainForMigration : IInitChain
{
    private readonly IApplicationStateManager _appStateManager;
    private readonly IMigrationService _migrationService;
    private readonly IMigrationModeResolver _migrationModeResolver;
    private readonly IFileSystemChangeWatcher[] _fileWatchers;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly IExceptionHandler<InitChainForMigration> _exceptionHandler;
    private readonly ILogger<InitChainForMigration> _logger;

    public InitChainForMigration(
        IApplicationStateManager appStateManager,
        IMigrationService migrationService,
        IMigrationModeResolver migrationModeResolver,
        IFileSystemChangeWatcher[] fileWatchers,
        IFileTreeManager fileTreeManager,
        IExceptionHandler<InitChainForMigration> exceptionHandler,
        ILogger<InitChainForMigration> logger)
    {
        _appStateManager = appStateManager;
        _migrationService = migrationService;
        _migrationModeResolver = migrationModeResolver;
        _fileWatchers = fileWatchers;
        _fileTreeManager = fileTreeManager;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    /// <summary>
    /// Only the tree load is guarded. Exceptions from the state change, the watchers or
    /// StartMigration propagate to the caller.
    /// </summary>
    public async Task Init(CancellationToken cancellationToken)
    {
        if (await _migrationModeResolver.ResolveModeAndRestartIfNeeded(cancellationToken))
        {
            // App is restarting, stopping the init chain
            return;
        }
        // The app enters SYNC_MIGRATING before the tree load, so that state holds even if the load
        // fails.
        await _appStateManager.ChangeStateWhenAll(AppState.SYNC_MIGRATING);

        try
        {
            await _fileTreeManager.LoadTree();
        }
        catch (Exception exception)
        {
            // The failure is reported with a message shown to the user, and init continues, so the
            // watchers and the migration still start this session.
            _exceptionHandler.HandleAsError(exception,
                message: "Failed to load the file tree. Downloads of files that are not converted yet are unavailable for this session.",
                showMessage: true);
        }

        _logger.LogInformation("Starting File Watchers");
        foreach (var fileWatcher in _fileWatchers)
        {
            fileWatcher.StartWatchingRoot();
        }

        // Awaited as the final step. Unlike the tree load, it receives the cancellation token.
        await _migrationService.StartMigration(cancellationToken);
    }
}
