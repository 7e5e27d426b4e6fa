/*
 * Runs the startup sequence for the v4 run mode. After the resolver check, it runs the debug
 * unlock hook and any pending migration retry. It then either connects the sync root and
 * initializes the sync engine, or only refreshes the sync root identity when the root is already
 * connected. Next it sets SYNC_URGENT and starts remote observing, the subscription refresh,
 * provider state, special directories, the sync engine, the notifier and the badge service in
 * order, then publishes success. An exception from any step skips the rest and publishes a failure
 * message; unlike InitChain there is no finally block and no background mode checker.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.App;

internal class InitChainV4 : IInitChain
{
    private readonly IMediator _mediator;
    private readonly ILogger<InitChainV4> _logger;
    private readonly IExceptionHandler<InitChainV4> _exceptionHandler;
    private readonly IApplicationStateManager _applicationStateManager;
    private readonly IRalveRiaSessionManager _ralveRiaSessionManager;
    private readonly ISyncProviderStateService _syncProviderStateService;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly ISyncEngineManager _syncEngineManager;
    private readonly ISpecialDirsHandler _specialDirsHandler;
    private readonly IDebugService _debugService;
    private readonly IMigrationModeResolver _migrationModeResolver;
    private readonly IMigrationRetryService _migrationRetryService;
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IUnsyncableFilesNotifier _unsyncableFilesNotifier;
    private readonly IExplorerErrorBadgeService _explorerErrorBadgeService;

    public InitChainV4(
        IApplicationStateManager applicationStateManager,
        IRalveRiaSessionManager ralveRiaSessionManager,
        IMediator mediator,
        IExceptionHandler<InitChainV4> exceptionHandler,
        ILogger<InitChainV4> logger,
        ISyncProviderStateService syncProviderStateService,
        ICurrentUserManager currentUserManager,
        ISyncEngineManager syncEngineManager,
        ISpecialDirsHandler specialDirsHandler,
        IDebugService debugService,
        IMigrationModeResolver migrationModeResolver,
        IMigrationRetryService migrationRetryService,
        ISyncRootRegistrar syncRootRegistrar,
        IUnsyncableFilesNotifier unsyncableFilesNotifier,
        IExplorerErrorBadgeService explorerErrorBadgeService)
    {
        _applicationStateManager = applicationStateManager;
        _ralveRiaSessionManager = ralveRiaSessionManager;
        _mediator = mediator;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _syncProviderStateService = syncProviderStateService;
        _currentUserManager = currentUserManager;
        _syncEngineManager = syncEngineManager;
        _specialDirsHandler = specialDirsHandler;
        _debugService = debugService;
        _migrationModeResolver = migrationModeResolver;
        _migrationRetryService = migrationRetryService;
        _syncRootRegistrar = syncRootRegistrar;
        _unsyncableFilesNotifier = unsyncableFilesNotifier;
        _explorerErrorBadgeService = explorerErrorBadgeService;
    }

    public async Task Init(CancellationToken cancellationToken)
    {
        // before init, we need to check if we need to restart the app
        // to change the run mode (v4 or v6)
        if (await _migrationModeResolver.ResolveModeAndRestartIfNeeded(cancellationToken))
        {
            // App is restarting, stopping the init chain
            return;
        }

        try
        {
            await _debugService.OnUnlock();
            // A pending migration retry is attempted before anything touches the sync root. If it
            // throws, none of the sync root or sync engine steps below run.
            await _migrationRetryService.TryRunIfNeeded(cancellationToken);
            // IsConnected chooses the path. When it is false, the sync root is connected and the
            // sync engine initialized; when it is true, only the identity is refreshed. In both
            // cases all later steps, including _syncEngineManager.Start, still run.
            if (!_syncRootRegistrar.IsConnected)
            {
                _logger.LogInformation("Creating the sync root now that the journal ids are available");
                await _syncRootRegistrar.Connect(cancellationToken);
                _logger.LogInformation("Initializing sync engine");
                // Init is called only on the connect path, after Connect completes. An already
                // connected root reaches Start without this call.
                await _syncEngineManager.Init();
            }
            else
            {
                _logger.LogInformation("Refreshing sync root identity");
                // Refresh identity across app upgrades (e.g. different executable paths)
                await _syncRootRegistrar.RefreshSyncRootIdentity();
            }

            // The state change is awaited before any of the services below are started.
            await _applicationStateManager.ChangeStateWhenAll(AppState.SYNC_URGENT);
            _logger.LogInformation("Starting observing remote in RalveRia");
            _ralveRiaSessionManager.StartObservingRemote();
            _logger.LogInformation("Updating user subscription information");
            await _currentUserManager.RefreshUserSubscription(false, cancellationToken);
            _logger.LogInformation("Starting sync provider state");
            await _syncProviderStateService.Start();
            _logger.LogInformation("Setting up special directories");
            await _specialDirsHandler.Initialize();
            _logger.LogInformation("Starting sync engine");
            await _syncEngineManager.Start();
            // Both are started without awaiting, after the sync engine start has completed. The
            // success message follows immediately.
            _unsyncableFilesNotifier.Start();
            _explorerErrorBadgeService.Start();
            _logger.LogInformation("Init chain finished");

            await _mediator.Publish(new InitChainFinishedMessage
            {
                IsSuccessful = true,
            }, cancellationToken);
        }
        catch (Exception e)
        {
            // The exception is reported as it is, without the InitChainFailureException wrapping
            // that InitChain uses, and the failure message is then published.
            _exceptionHandler.HandleAsError(e);
            await _mediator.Publish(new InitChainFinishedMessage
            {
                IsSuccessful = false,
            }, cancellationToken);
        }
    }
}
