/*
 * Runs the full startup sequence for the normal run mode. It first asks the migration mode
 * resolver whether the app must restart into another mode, and stops if so. Otherwise it starts
 * the background mode checker and validates locker versions. When they are valid, it repairs the
 * file tree, scans cloud storage, reads cached tree versions, starts the jobs pipeline,
 * reconciliation and file watchers in that order, then publishes a success message. Any exception
 * aborts the remaining steps and publishes a failure message, and the TREE_UPLOAD sync flag is
 * cleared afterwards in every case.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.FileTreeModule;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.App;

internal class InitChain : IInitChain
{
    /// <summary>
    /// StartWatchingRoot is called on every watcher in this array as the last startup step. An
    /// empty array starts no watchers.
    /// </summary>
    private readonly IFileSystemChangeWatcher[] _fileWatchers;
    private readonly IMediator _mediator;
    private readonly IJobManager _jobManager;
    private readonly ILockersVersionValidator _lockersVersionValidator;
    private readonly IFileTreeVersionManager _fileTreeVersionManager;
    private readonly ILogger<InitChain> _logger;
    private readonly IExceptionHandler<InitChain> _exceptionHandler;
    private readonly IReconciliationService _reconciliationService;
    private readonly IReconcileInitiator _reconcileInitiator;
    private readonly IFileTreeRepairService _fileTreeRepairService;
    private readonly ILockerInformationLogger _lockerInformationLogger;
    private readonly ICloudStorageCleaner _cloudStorageCleaner;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IApplicationStateManager _appStateManager;
    private readonly IMigrationModeResolver _migrationModeResolver;
    private readonly IMigrationModeBackgroundChecker _migrationModeBackgroundChecker;

    /// <summary>
    /// Only stores the sixteen injected dependencies. No startup work happens until Init is called.
    /// </summary>
    public InitChain(
        IFileSystemChangeWatcher[] fileWatchers,
        IJobManager jobManager,
        ILockersVersionValidator lockersVersionValidator,
        IFileTreeVersionManager fileTreeVersionManager,
        IReconciliationService reconciliationService,
        IReconcileInitiator reconcileInitiator,
        ILogger<InitChain> logger,
        IExceptionHandler<InitChain> exceptionHandler,
        IMediator mediator,
        IFileTreeRepairService fileTreeRepairService,
        ILockerInformationLogger lockerInformationLogger,
        ICloudStorageCleaner cloudStorageCleaner,
        IAppSettingsRepository appSettingsRepository,
        IApplicationStateManager appStateManager,
        IMigrationModeResolver migrationModeResolver,
        IMigrationModeBackgroundChecker migrationModeBackgroundChecker)
    {
        _reconciliationService = reconciliationService;
        _reconcileInitiator = reconcileInitiator;
        _fileWatchers = fileWatchers;
        _jobManager = jobManager;
        _lockersVersionValidator = lockersVersionValidator;
        _fileTreeVersionManager = fileTreeVersionManager;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _mediator = mediator;
        _fileTreeRepairService = fileTreeRepairService;
        _lockerInformationLogger = lockerInformationLogger;
        _cloudStorageCleaner = cloudStorageCleaner;
        _appSettingsRepository = appSettingsRepository;
        _appStateManager = appStateManager;
        _migrationModeResolver = migrationModeResolver;
        _migrationModeBackgroundChecker = migrationModeBackgroundChecker;
    }

    /// <summary>
    /// Only the mode resolver and the Publish calls receive cancellationToken. The other steps run
    /// without it, and the locker information logger is given CancellationToken.None explicitly.
    /// </summary>
    public async Task Init(CancellationToken cancellationToken)
    {
        // before init, we need to check if we need to restart the app
        // to change the run mode (v4 or v6)
        if (await _migrationModeResolver.ResolveModeAndRestartIfNeeded(cancellationToken))
        {
            // App is restarting, stopping the init chain
            return;
        }

        // Started before the try block, so the background mode check keeps running even when the
        // chain fails or the locker versions are invalid.
        _migrationModeBackgroundChecker.Start();

        try
        {
            // When validation returns false, every step is skipped and no InitChainFinishedMessage
            // is published at all. Only the finally block runs.
            if (await _lockersVersionValidator.AreLockerVersionsValid())
            {
                // Raises the TREE_UPLOAD flag for the whole sequence. The finally block lowers it
                // whatever the outcome, including when this call itself throws.
                await _appStateManager.ChangeSyncState(EvriLix.Shared.Data.SyncState.TREE_UPLOAD, true);
                _logger.LogInformation("Checking the file tree for errors");
                await _fileTreeRepairService.RepairFileTree();
                _logger.LogInformation("Scanning cloud storage");
                await _cloudStorageCleaner.Scan();
                _logger.LogInformation("Logging locker information");
                await _lockerInformationLogger.LogInformation(CancellationToken.None);
                _logger.LogInformation("Retrieving cached tree versions");
                // Cached tree versions are read before the jobs pipeline and the reconciler start,
                // so both begin with those versions already loaded.
                await _fileTreeVersionManager.ReadLastSyncedTreeVersions();
                _logger.LogInformation("Starting Jobs pipeline");
                await _jobManager.Start();
                _logger.LogInformation("Running reconciler");
                // The reconciler's first scan is awaited here, before periodic reconciliation is
                // scheduled and before any file watcher starts.
                await _reconciliationService.TriggerScan();
                _logger.LogInformation("Scheduling reconciliation");
                _reconcileInitiator.Start();
                _logger.LogInformation("Starting File Watchers");
                foreach (var fileWatcher in _fileWatchers)
                {
                    fileWatcher.StartWatchingRoot();
                }

                // Reached only when every step above completed without throwing.
                await _mediator.Publish(new InitChainFinishedMessage
                {
                    IsSuccessful = true,
                }, cancellationToken);
            }
        }
        catch (Exception e)
        {
            // The caught exception and a message go to ExceptionHelper to build an
            // InitChainFailureException, which is reported as an error. Steps after the one that
            // threw never run.
            _exceptionHandler.HandleAsError(ExceptionHelper.CreateWithEmptyStackTrace<InitChainFailureException>("Init chain failed", e));
            await _mediator.Publish(new InitChainFinishedMessage
            {
                IsSuccessful = false,
            }, cancellationToken);
        }
        finally
        {
            // Runs on the success path, the failure path and the invalid-versions path alike.
            await _appStateManager.ChangeSyncState(EvriLix.Shared.Data.SyncState.TREE_UPLOAD, false);
        }
    }
}
