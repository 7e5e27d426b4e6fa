/*
 * Runs the app's startup sequence after the user's key pair is unlocked or created, or when a
 * start is requested. It checks locker versions and marks sync as in progress. It then repairs the
 * file tree, scans cloud storage, logs locker details and loads the last synced tree versions.
 * After that it starts the job pipeline, runs and then schedules reconciliation, and finally
 * starts every file watcher. The outcome is published as an InitChainFinishedMessage, and when the
 * user becomes unauthenticated only the file watchers are stopped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Data.Enums;

namespace EvriLix.App.Services.Chains;

internal class InitChain :
  INotificationHandler<UserKeyPairUnlockedMessage>,
  INotificationHandler<UserKeyPairCreatedMessage>,
  INotificationHandler<InitChainRequestMessage>,
  INotificationHandler<UserUnauthenticatedMessage>
{
  /// <summary>
  /// Every injected watcher is started by Init and stopped by the unauthenticated handler.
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
      IApplicationStateManager appStateManager)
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
  }

  /// <summary>
  /// Each step is awaited before the next begins, so a later step only starts once the earlier one
  /// has finished. If any step throws, the remaining steps are skipped and control jumps to the
  /// catch.
  /// </summary>
  public async Task Init()
  {
    try
    {
      // When validation returns false, the method exits before any other step: sync state is left
      // unchanged and no InitChainFinishedMessage is published, so listeners receive neither
      // success nor failure.
      if (!await _lockersVersionValidator.AreLockerVersionsValid())
        return;

      await _appStateManager.ChangeSyncState(SyncState.Syncing, true);

      _logger.LogInformation("Checking the file tree for errors");
      await _fileTreeRepairService.RepairFileTree();

      _logger.LogInformation("Scanning cloud storage");
      await _cloudStorageCleaner.Scan();

      _logger.LogInformation("Logging locker information");
      await _lockerInformationLogger.LogInformation();

      _logger.LogInformation("Retrieving cached tree versions");
      await _fileTreeVersionManager.ReadLastSyncedTreeVersions();

      _logger.LogInformation("Starting Jobs pipeline");
      await _jobManager.Start();

      _logger.LogInformation("Running reconciler");
      await _reconciliationService.TriggerScan();

      _logger.LogInformation("Scheduling reconciliation");
      // This call is synchronous; the method does not wait for any scheduled reconciliation to
      // run.
      _reconcileInitiator.Start();

      _logger.LogInformation("Starting File Watchers");
      // Watchers start last, after reconciliation has been scanned and scheduled. An exception
      // from one watcher leaves the following watchers unstarted and goes to the catch.
      foreach (var fw in _fileWatchers)
        fw.StartWatchingRoot();

      // Success is published only after every earlier step and every watcher start has completed
      // without throwing.
      await _mediator.Publish(new InitChainFinishedMessage { IsSuccessful = true });
    }
    catch (Exception e)
    {
      // The caught exception becomes the inner exception of an InitChainFailureException, which is
      // reported as an error; IsSuccessful = false is then published.
      _exceptionHandler.HandleAsError(ExceptionHelper.CreateWithEmptyStackTrace<InitChainFailureException>("Init chain failed", e));
      await _mediator.Publish(new InitChainFinishedMessage { IsSuccessful = false });
    }
  }

  /// <summary>
  /// Unlocking, key pair creation and an explicit request all run the same full chain. Init keeps
  /// no flag between runs, so each notification repeats every step.
  /// </summary>
  public async Task Handle(UserKeyPairUnlockedMessage notification, CancellationToken cancellationToken)
  {
    await Init();
  }
  public async Task Handle(UserKeyPairCreatedMessage notification, CancellationToken cancellationToken)
  {
    await Init();
  }

  public async Task Handle(InitChainRequestMessage notification, CancellationToken cancellationToken)
  {
    await Init();
  }

  /// <summary>
  /// Only the file watchers are stopped here; the jobs and reconciliation started by Init are not
  /// touched, and the method completes synchronously.
  /// </summary>
  public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
  {
    foreach (var fw in _fileWatchers)
      fw.StopWatchingRoot();

    return Task.CompletedTask;
  }
}
