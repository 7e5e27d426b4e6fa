using System.Diagnostics;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Core.ApplicationSettings;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Services.IO;
using EvriLix.Shared.Services.Migration;
using EvriLix.Shared.Contracts.SyncEngine;
using R3;

namespace EvriLix.Shared.Services;

/// <summary>
/// Orchestrates one migration run: a remote phase through ralveria under a locked sync root, then
/// local disk moves, with progress, step and diagnostics reporting.
/// </summary>
public class MigrationService : IMigrationService, IAsyncDisposable
{
  private readonly MigrationProgressReporter _progressReporter = new();
  private readonly ISyncRootPathProvider _pathProvider;
  private readonly ISyncRootRegistrar _syncRootRegistrar;
  private readonly ISyncRootManager _syncRootManager;
  private readonly ISpecialDirsHandler _specialDirsHandler;
  private readonly IRalveRiaJournalNodeOperations _nodeOperations;
  private readonly IRalveRiaMigrationManager _migrationManager;
  private readonly ICurrentUserManager _currentUserManager;
  private readonly IAppSettingsRepository _appSettingsRepository;
  private readonly IAppRestarter _appRestarter;
  private readonly IMessageBoxWrapper _messageBoxWrapper;
  private readonly IMigratedNodeLookupService _migratedNodeLookupService;
  private readonly IFilePinStateHandler _filePinStateHandler;
  private readonly IUserKeyPairManager _keyPairManager;
  private readonly IDebugDelayService _debugDelayService;
  private readonly ICorruptedLockersManager _corruptedLockersManager;

  private readonly ILogger<MigrationService> _logger;
  private readonly IExceptionHandler<MigrationService> _exceptionHandler;

  /// <summary>
  /// Starts at RemoteMigration so subscribers see a defined step before any run begins;
  /// BehaviorSubject replays the latest step to late subscribers.
  /// </summary>
  private readonly BehaviorSubject<MigrationStep> _step = new(MigrationStep.RemoteMigration);
  private readonly MigrationDiagnosticsReporter _diagnosticsReporter;

  private readonly PlaceholderConverter _placeholderConverter;
  private readonly ReservedNameDeconflicter _reservedNameDeconflicter;
  private readonly RootItemMover _rootItemMover;
  private readonly IMigrationSyncRootLock _migrationSyncRootLock;

  public MigrationService(
    ISyncRootPathProvider pathProvider,
    ISyncRootRegistrar syncRootRegistrar,
    ISyncRootManager syncRootManager,
    ISpecialDirsHandler specialDirsHandler,
    IRalveRiaJournalNodeOperations nodeOperations,
    IRalveRiaMigrationManager migrationManager,
    ICurrentUserManager currentUserManager,
    IAppSettingsRepository appSettingsRepository,
    IAppRestarter appRestarter,
    IMessageBoxWrapper messageBoxWrapper,
    IMigrationWarningService migrationWarningService,
    IMigratedNodeLookupService migratedNodeLookupService,
    IFilePinStateHandler filePinStateHandler,
    IUserKeyPairManager keyPairManager,
    IDebugDelayService debugDelayService,
    ICorruptedLockersManager corruptedLockersManager,
    PlaceholderConverter placeholderConverter,
    ReservedNameDeconflicter reservedNameDeconflicter,
    RootItemMover rootItemMover,
    IMigrationSyncRootLock migrationSyncRootLock,
    ILogger<MigrationService> logger,
    IExceptionHandler<MigrationService> exceptionHandler)
  {
    _pathProvider = pathProvider;
    _syncRootRegistrar = syncRootRegistrar;
    _syncRootManager = syncRootManager;
    _specialDirsHandler = specialDirsHandler;
    _nodeOperations = nodeOperations;
    _migrationManager = migrationManager;
    _currentUserManager = currentUserManager;
    _appSettingsRepository = appSettingsRepository;
    _appRestarter = appRestarter;
    _messageBoxWrapper = messageBoxWrapper;
    _diagnosticsReporter = new MigrationDiagnosticsReporter(migrationWarningService);
    _placeholderConverter = placeholderConverter;
    _reservedNameDeconflicter = reservedNameDeconflicter;
    _rootItemMover = rootItemMover;
    _migrationSyncRootLock = migrationSyncRootLock;
    _migratedNodeLookupService = migratedNodeLookupService;
    _filePinStateHandler = filePinStateHandler;
    _keyPairManager = keyPairManager;
    _debugDelayService = debugDelayService;
    _corruptedLockersManager = corruptedLockersManager;
    _logger = logger;
    _exceptionHandler = exceptionHandler;
  }

  public Observable<double> Progress => _progressReporter.Progress;

  public Observable<MigrationStep> Step => _step;

  // Live snapshot of the in-flight migration's metrics.
  internal MigrationStats Stats => _diagnosticsReporter.Stats;

  /// <summary>
  /// 0 = idle, 1 = running; changed only through Interlocked and Volatile so concurrent callers see
  /// a consistent flag.
  /// </summary>
  private int _migrationInProgress;

  public async Task StartMigration(CancellationToken cancellationToken)
  {
    // Reentry guard: bail with a warning rather than queue a second concurrent run.
    if (Interlocked.CompareExchange(ref _migrationInProgress, 1, 0) != 0)
    {
      _logger.LogWarning("Migration already in progress — ignoring concurrent StartMigration call");
      return;
    }

    var migrationStarted = false;

    try
    {
      // Fresh migration attempt — clear any progress and metrics left from a prior attempt.
      _progressReporter.Reset();
      _diagnosticsReporter.StartRun();

      var migrationState = await _migrationManager.GetMigrationState(
        new UnlockSettings
        {
          IdentityId = _currentUserManager.User.Uuid,
          CachePath = AppConstants.RALVERIA_CACHE_PATH,
        },
        cancellationToken);

      // These states mean this data must stay on V3, so the run persists V3 and restarts instead
      // of migrating.
      if (migrationState is MigrationState.Never or MigrationState.LegacyMigratedWithOldVersion)
      {
        _logger.LogWarning(
          "Migration not allowed (state={State}); reverting to V3",
          migrationState);

        await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V3);
        _appRestarter.RequestRestart(Array.Empty<string>());
        return;
      }

      if (migrationState == MigrationState.VersionTooLowAfterMigration)
      {
        _logger.LogWarning(
          "Migration mode entered for VersionTooLowAfterMigration; switching to V4 and restarting");

        await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V4);
        _appRestarter.RequestRestart(Array.Empty<string>());
        return;
      }

      var needsRemoteMigration = migrationState is MigrationState.MustMigrate;
      // Evaluated once here; the local phase below uses this value even though the remote phase
      // runs in between.
      var needsLocalMigration = _syncRootManager.IsRegistered() &&
        _syncRootManager.GetSyncRootVersion() < CoreSettings.FirstRootVersionForV4;

      // ralveria reports RetryNeeded but the local sync root is already on the V4 version,
      // so there is nothing left to migrate locally.
      if (migrationState == MigrationState.RetryNeeded && !needsLocalMigration)
      {
        _logger.LogWarning(
          "Migration mode entered for RetryNeeded with up-to-date sync root; switching to V4 and restarting");

        await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V4);
        _appRestarter.RequestRestart(Array.Empty<string>());
        return;
      }

      // Nothing left to do — both the remote and local phases are already done.
      if (!needsRemoteMigration && !needsLocalMigration)
      {
        _logger.LogWarning("Remote and local migration are not needed, aborting");

        await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V4);
        _appRestarter.RequestRestart(Array.Empty<string>());
        return;
      }

      // Set only after every early-return path, so the finally block reports an abort for runs
      // that ended before any migration work.
      migrationStarted = true;

      try
      {
        if (needsRemoteMigration)
        {
          _logger.LogInformation("Starting remote migration");
          _step.OnNext(MigrationStep.RemoteMigration);

          _logger.LogInformation("Locking down the sync root");
          // The root is locked against user changes while ralveria rewrites remote state; the outer
          // finally always unlocks it, even on failure.
          AclHelper.ModifySecurityForMigration(_pathProvider.GetRootPath(), enable: true);
          var remoteSw = Stopwatch.StartNew();
          try
          {
            // Debug hook: optional delay after the sync root is locked, before migrate runs.
            await _debugDelayService
              .DelayAsync(DebugDelayPoint.MigrationServiceAfterLock, cancellationToken)
              .ConfigureAwait(false);
            await RemoteMigration(cancellationToken);
          }
          finally
          {
            remoteSw.Stop();
            // The duration is recorded in finally so failed or cancelled remote runs still carry
            // timing in diagnostics.
            _diagnosticsReporter.Stats.RemoteMigrationDuration = remoteSw.Elapsed;
          }
          _logger.LogInformation("Remote migration completed in {Elapsed}", remoteSw.Elapsed);
        }
      }
      finally
      {
        _logger.LogInformation("Unlocking sync root");
        // Runs even when no remote phase happened; the local phase needs the root writable either
        // way.
        AclHelper.ModifySecurityForMigration(_pathProvider.GetRootPath(), enable: false);
      }

      if (needsLocalMigration)
      {
        // Tells the reporter how to scale local progress; with a remote phase the two phases share
        // the 0 to 1 range.
        _progressReporter.EnterLocalPhase(hadRemotePhase: needsRemoteMigration);

        // Local disk moves require the pin handler to be stopped.
        _logger.LogInformation("Disabling pin state handler before local migration");
        // Disposed, not paused: the pin handler is not restarted in this method, which relies on
        // the restart that follows a migration.
        _filePinStateHandler.Dispose();

        _logger.LogInformation("Starting local migration");
        _step.OnNext(MigrationStep.LocalMigration);

        // Ensure the sync root is unlocked before local moves.
        _migrationSyncRootLock.Unlock();

        var localSw = Stopwatch.StartNew();
        try
        {
          await LocalMigration(cancellationToken);
        }
        finally
        {
          localSw.Stop();
          _diagnosticsReporter.Stats.LocalMigrationDuration = localSw.Elapsed;
        }
        _logger.LogInformation("Local migration completed in {Elapsed}", localSw.Elapsed);

        _progressReporter.Complete();
      }

      _logger.LogInformation("Migration completed");
      _step.OnNext(MigrationStep.Success);
    }
    catch (OperationCanceledException)
    {
      // Rethrown untouched so cancellation neither goes to the error handler nor publishes Failed;
      // the finally block reports it as an abort.
      throw;
    }
    catch (Exception e)
    {
      _exceptionHandler.HandleAsError(e, "Migration failed");
      _step.OnNext(MigrationStep.Failed);
      throw;
    }
    finally
    {
      // Diagnostics are reported here for all terminal paths: an abort report when the
      // migration never started or was cancelled, a completion report otherwise.
      if (!migrationStarted || cancellationToken.IsCancellationRequested)
      {
        _diagnosticsReporter.ReportAbort();
      }
      else
      {
        _diagnosticsReporter.ReportCompletion();
      }

      // Cleared last, after diagnostics, so a new StartMigration cannot reset the reporter while
      // this run is still reporting.
      Volatile.Write(ref _migrationInProgress, 0);
    }
  }

  public async ValueTask DisposeAsync()
  {
    // Final safety net: report an abort if a migration is still marked as in progress.
    if (Volatile.Read(in _migrationInProgress) != 0)
    {
      _diagnosticsReporter.ReportAbort();
    }
    await ValueTask.CompletedTask;
  }

  private async Task RemoteMigration(CancellationToken cancellationToken)
  {
    // Force ralveria to reload its index before the native migration walks local state.
    await _nodeOperations.ForceRefreshLocalState();

    using var secret = _keyPairManager.KeyPair.Secret.GetSecureByteArray(true);
    var operation = _migrationManager.Run(secret.Buffer, cancellationToken);

    // The progress subscription is disposed right after the operation, so no remote progress
    // reaches the reporter once the local phase starts.
    using (operation.Progress.Subscribe(_progressReporter.ReportRemoteProgress))
    {
      await operation.Operation.Invoke();
    }

    // Reload after Run so the local-migration loaders see the migrated files tree.
    await _nodeOperations.ForceRefreshLocalState();
  }

  private async Task LocalMigration(CancellationToken cancellationToken)
  {
    AclHelper.AllowChildItemCreation(_pathProvider.GetRootPath());

    // Make the loaders below read the migrated files tree that ralveria just wrote.
    await _nodeOperations.ForceRefreshLocalState();

    _logger.LogInformation("Loading V3-to-V4 tree index map");
    // Must come before the deconflicter, mover and converter, which read the tree cache filled
    // here.
    await _migratedNodeLookupService.LoadTrees(cancellationToken);

    // Per-run aggregates exposed to the migration-quality warning and diagnostics report.
    _diagnosticsReporter.Stats.RemoteNodeCount = _migratedNodeLookupService.Count;
    _diagnosticsReporter.Stats.RalveRiaExtraEntries = _migratedNodeLookupService.RalveRiaExtraEntries;
    _diagnosticsReporter.Stats.DroppedLockers = _corruptedLockersManager.Count;

    if (_diagnosticsReporter.Stats.DroppedLockers > 0)
    {
      _logger.LogWarning(
        "Lockers dropped during tree load: {Count}. Their placeholders will fall to the unmapped path",
        _diagnosticsReporter.Stats.DroppedLockers);
    }

    // Renames come before the move so items with reserved names do not collide inside My Files.
    _reservedNameDeconflicter.Run();

    _logger.LogInformation("Initializing special directories");
    await _specialDirsHandler.Initialize();

    // One volume handle is shared by the mover and the converter and is released when this method
    // returns.
    using var driveHandleReference = _pathProvider.GetSyncRootDriveHandle();

    var rootPath = _pathProvider.GetRootPath();
    var destination = Path.Combine(rootPath, "My Files");

    // Items are moved into My Files first; conversion then walks only that destination folder.
    await _rootItemMover.Run(rootPath, driveHandleReference, destination, _diagnosticsReporter.Stats, _progressReporter.ReportMoveProgress, cancellationToken);
    _logger.LogInformation("Finished moving items");

    _logger.LogInformation("Starting placeholder conversion");
    await _placeholderConverter.Run(
      destination, driveHandleReference, _diagnosticsReporter.Stats, _progressReporter.ReportConvertProgress, cancellationToken);

    _logger.LogInformation("Updating sync root version");
    try
    {
      // The sync root version is updated last, so a run that fails earlier leaves the version
      // below FirstRootVersionForV4 and the local phase runs again.
      await _syncRootRegistrar.UpdateSyncRoot();
    }
    catch (Exception ex)
    {
      _messageBoxWrapper.ShowMigrationError(
        $"Failed to update sync root after disconnect: {ex.Message}. The application will restart to retry.");
      // The restart is requested before the throw; StartMigration then still publishes Failed and
      // rethrows the wrapped exception.
      _appRestarter.RequestRestart(Array.Empty<string>());
      throw new MigrationSyncRootUpdateException("Sync root update failed after disconnect during migration", ex);
    }
  }

  /// <summary>
  /// Runs the placeholder conversion over the moved local folder through
  /// <see cref="PlaceholderConverter"/>, reporting progress through the shared reporter.
  /// </summary>
  /// <param name="myFilesPath">Root folder after directory move (My Files).</param>
  /// <param name="driveHandleReference">Handle to the sync root drive volume.</param>
  /// <param name="cancellationToken">For cancellation.</param>
  internal Task ConvertPlaceholders(string myFilesPath, SafeHandleReference driveHandleReference, CancellationToken cancellationToken)
  {
    return _placeholderConverter.Run(
      myFilesPath, driveHandleReference, _diagnosticsReporter.Stats, _progressReporter.ReportConvertProgress, cancellationToken);
  }

  /// <summary>
  /// Runs the reserved-name deconfliction pass over the tree cached by the previous
  /// <c>LoadTrees</c> call.
  /// </summary>
  internal void DeconflictReservedNames()
  {
    _reservedNameDeconflicter.Run();
  }

  /// <summary>
  /// Moves legacy items from <paramref name="rootPath"/> into <paramref name="destination"/>
  /// via <see cref="RootItemMover"/>, reporting per-item progress through the same
  /// reporter the orchestrator subscribes to. Caller owns the drive handle reference.
  /// </summary>
  internal Task MoveItems(string rootPath, SafeHandleReference driveHandleReference, string destination, CancellationToken cancellationToken)
  {
    return _rootItemMover.Run(rootPath, driveHandleReference, destination, _diagnosticsReporter.Stats, _progressReporter.ReportMoveProgress, cancellationToken);
  }

  /// <summary>
  /// Called after the StartMigration flow has completed successfully: switches to V4 mode
  /// and restarts. Diagnostics are reported by StartMigration's finally block.
  /// </summary>
  public async Task CompleteMigrationAndRestart(CancellationToken cancellationToken)
  {
    _logger.LogInformation("Completing migration, switching to V4 mode and restarting");

    // Persist V4 before restarting so the new process does not enter Migration mode again.
    await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V4);
    _appRestarter.RequestRestart(Array.Empty<string>());
  }
}
