/*
 * Runs one migration at a time. It reads the migration state, and either switches the runtime mode
 * and requests a restart, or runs a remote phase followed by a local phase. Progress and the
 * current step are published through observables. Each run resets progress and diagnostics first,
 * and its finally block sends exactly one abort or completion summary, because the diagnostics
 * reporter latches on its first report. The local phase loads the tree map, deconflicts names,
 * moves root items into "My Files", converts placeholders and then updates the sync-root version.
 * Failures go to the exception handler and become a RetryNeeded or Failed step before being
 * rethrown.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;
using AppConstants = EvriLix.Shared.Data.AppConstants;
using EvriLix.Shared.Contracts.UI;
using IMigrationWarningService = EvriLix.Shared.Contracts.IMigrationWarningService;

namespace EvriLix.Shared;

public class MigrationService : IMigrationService, IAsyncDisposable
{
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
    private readonly MigrationDiagnosticsReporter _diagnosticsReporter;
    /// <summary>
    /// Created here rather than injected, so this instance owns its 0-1 progress stream;
    /// StartMigration resets it to 0 at the start of every run.
    /// </summary>
    private readonly MigrationProgressReporter _progressReporter = new();
    private readonly PlaceholderConverter _placeholderConverter;
    private readonly ReservedNameDeconflicter _reservedNameDeconflicter;
    private readonly RootItemMover _rootItemMover;
    private readonly IMigrationSyncRootLock _migrationSyncRootLock;
    private readonly IUpdaterServiceClient _updaterServiceClient;

    /// <summary>
    /// Starts at Remote so subscribers see a value before any run; a run then moves it to Local,
    /// Finished, RetryNeeded or Failed.
    /// </summary>
    private readonly BehaviorSubject<MigrationStep> _step;
    /// <summary>
    /// 0 while idle and 1 while StartMigration runs; it is set by compare-exchange on entry,
    /// cleared in that method's finally block and read by DisposeAsync.
    /// </summary>
    private int _migrationInProgress;

    /// <summary>
    /// StartRun replaces the stats object, so a reference taken during an earlier run keeps that
    /// run's numbers and never sees the new run's.
    /// </summary>
    internal MigrationStats Stats => _diagnosticsReporter.Stats;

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
        IUpdaterServiceClient updaterServiceClient,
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
        // Built here around the warning service, so its once-per-run report latch belongs to this
        // service alone.
        _diagnosticsReporter = new MigrationDiagnosticsReporter(migrationWarningService);
        _placeholderConverter = placeholderConverter;
        _reservedNameDeconflicter = reservedNameDeconflicter;
        _rootItemMover = rootItemMover;
        _migrationSyncRootLock = migrationSyncRootLock;
        _updaterServiceClient = updaterServiceClient;
        _migratedNodeLookupService = migratedNodeLookupService;
        _filePinStateHandler = filePinStateHandler;
        _keyPairManager = keyPairManager;
        _debugDelayService = debugDelayService;
        _corruptedLockersManager = corruptedLockersManager;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _step = new BehaviorSubject<MigrationStep>(MigrationStep.Remote);
    }

    public Observable<double> Progress => _progressReporter.Progress;
    public Observable<MigrationStep> Step => _step;

    public async Task StartMigration(CancellationToken cancellationToken)
    {
        // Only the caller that flips 0 to 1 proceeds. A concurrent caller returns at once without
        // waiting for the active run, and because it never enters the try block it neither clears
        // the flag nor reports diagnostics.
        if (Interlocked.CompareExchange(ref _migrationInProgress, 1, 0) != 0)
        {
            _logger.LogWarning("Migration already in progress — ignoring concurrent StartMigration call");
            return;
        }

        // Stays false on every early-return path, so the finally block reports those runs as
        // aborted rather than completed.
        bool migrationStarted = false;

        try
        {
            // Both resets come before the state query, so the early-return paths also publish 0
            // progress and report against fresh stats.
            _progressReporter.Reset();
            _diagnosticsReporter.StartRun();

            var migrationState = await _migrationManager.GetMigrationState(new UnlockSettings
            {
                IdentityId = _currentUserManager.User.Uuid,
                CachePath = AppConstants.RALVERIA_CACHE_PATH,
            }, cancellationToken);

            if (migrationState is MigrationState.AppOutdated or MigrationState.RecoveryOnlyMode)
            {
                _logger.LogWarning("Migration not allowed (state={State}); reverting to V3", migrationState);
                await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.Legacy);
                _appRestarter.RequestRestart();
                return;
            }

            if (migrationState == MigrationState.VersionTooLowAfterMigration)
            {
                _logger.LogWarning("Migration mode entered for VersionTooLowAfterMigration; switching to V4 and restarting");
                await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.NlFileProvider);
                _appRestarter.RequestRestart();
                return;
            }

            // Remote work runs only for Allowed; local work needs a registered sync root whose
            // version is below FirstRootVersionForV4. For example, RetryNeeded with an old sync
            // root gives remote false and local true, so only the local phase runs.
            bool needsRemoteMigration = migrationState == MigrationState.Allowed;
            bool needsLocalMigration = _syncRootManager.IsRegistered() && _syncRootManager.GetSyncRootVersion() < CoreSettings.FirstRootVersionForV4;

            // RetryNeeded with an up-to-date sync root leaves nothing to migrate
            // locally — switch to V4 instead of sitting idle in migration.
            if (migrationState == MigrationState.RetryNeeded && !needsLocalMigration)
            {
                _logger.LogWarning("Migration mode entered for RetryNeeded with up-to-date sync root; switching to V4 and restarting");
                await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.NlFileProvider);
                _appRestarter.RequestRestart();
                return;
            }

            if (!needsRemoteMigration && !needsLocalMigration)
            {
                _logger.LogWarning("Remote and local migration are not needed, aborting");
                await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.NlFileProvider);
                _appRestarter.RequestRestart();
                return;
            }

            // From here the run counts as started, and the finally block reports completion unless
            // the token was cancelled; the updater is disabled before any sync-root change.
            migrationStarted = true;
            _updaterServiceClient.Disable();

            // The unlocking finally block runs even when no remote migration was needed and no
            // rule was added, so the ACL call with addRule false is made on every started run.
            try
            {
                if (needsRemoteMigration)
                {
                    _logger.LogInformation("Starting remote migration");
                    _step.OnNext(MigrationStep.Remote);
                    _logger.LogInformation("Locking down the sync root");
                    AclHelper.ModifySecurityForMigration(_pathProvider.GetRootPath(), addRule: true);

                    // The try/finally records the remote duration even when the remote run throws
                    // or is cancelled.
                    var remoteSw = System.Diagnostics.Stopwatch.StartNew();
                    try
                    {
#pragma warning disable CA2007 // Test-only serialized execution; not a library consumer.
                        await _debugDelayService.DelayAsync(DebugDelayPoint.MigrationBeforeRemoteMigration, cancellationToken).ConfigureAwait(false);
#pragma warning restore CA2007

                        await RemoteMigration(cancellationToken);
                    }
                    finally
                    {
                        remoteSw.Stop();
                        _diagnosticsReporter.Stats.RemoteMigrationDuration = remoteSw.Elapsed;
                    }

                    _logger.LogInformation("Remote migration completed in {Elapsed}", remoteSw.Elapsed);
                }
            }
            finally
            {
                _logger.LogInformation("Unlocking sync root");
                AclHelper.ModifySecurityForMigration(_pathProvider.GetRootPath(), addRule: false);
            }

            if (needsLocalMigration)
            {
                // Local progress starts at 0.5 after a remote phase and at 0 otherwise. Moving
                // then takes 20% of the remaining range and conversion 80%, capped at 0.99.
                // Example after a remote phase: a move fraction of 0.5 gives 0.5 + 0.5 × 0.1 =
                // 0.55.
                _progressReporter.EnterLocalPhase(followsRemote: needsRemoteMigration);

                _logger.LogInformation("Disabling pin state handler before local migration");
                // The pin state handler is disposed before any local file work, and this service
                // does not recreate it.
                _filePinStateHandler.Dispose();

                _logger.LogInformation("Starting local migration");
                _step.OnNext(MigrationStep.Local);
                // Sets the shared lock's flag so IsLocked reads false from here on; nothing here
                // locks it again.
                _migrationSyncRootLock.Unlock();

                var localSw = System.Diagnostics.Stopwatch.StartNew();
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
                // This is the only call that reaches 1.0; a remote-only run stops at 0.5 at most,
                // because remote fractions are halved.
                _progressReporter.Complete();
            }

            _logger.LogInformation("Migration completed");
            _step.OnNext(MigrationStep.Finished);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown without going through the error handler or changing the
            // step.
            throw;
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsError(exception, "Migration failed", true);
            // MigrationIncompleteException, which LocalMigration throws for unconverted items,
            // maps to RetryNeeded; every other exception, including the sync-root update failure,
            // maps to Failed.
            _step.OnNext(exception is MigrationIncompleteException ? MigrationStep.RetryNeeded : MigrationStep.Failed);
            throw;
        }
        finally
        {
            // Runs that exited before migration started (early-return paths)
            // or were cancelled are recorded as aborted; all others report
            // their completion summary.
            if (!migrationStarted || cancellationToken.IsCancellationRequested)
            {
                _diagnosticsReporter.ReportAbort();
            }
            else
            {
                _diagnosticsReporter.ReportCompletion();
            }

            // Cleared last, after the report, so a new run can only start once this run's summary
            // has been sent.
            Volatile.Write(ref _migrationInProgress, 0);
        }
    }

    public ValueTask DisposeAsync()
    {
        // Disposing mid-run reports an abort. If StartMigration's finally runs later, the
        // reporter's latch stops a second report.
        if (Volatile.Read(in _migrationInProgress) != 0)
        {
            _diagnosticsReporter.ReportAbort();
        }

        return ValueTask.CompletedTask;
    }

    private async Task RemoteMigration(CancellationToken cancellationToken)
    {
        await _nodeOperations.ForceRefreshLocalState();

        // The secret buffer is handed to the migration manager and disposed in the finally block,
        // whether the run succeeds or throws.
        var secret = _keyPairManager.KeyPair!.Secret.GetSecureByteArray(true);
        try
        {
            var ralveRiaOperation = _migrationManager.Run(secret.Buffer, cancellationToken);

            // Remote fractions are forwarded and mapped to the 0-0.5 range; the subscription is
            // disposed once the operation ends, so late reports cannot move the bar.
            using (ralveRiaOperation.Progress.Subscribe(_progressReporter.ReportRemoteProgress))
            {
                await ralveRiaOperation.Operation();
            }

            await _nodeOperations.ForceRefreshLocalState();
        }
        finally
        {
            secret?.Dispose();
        }
    }

    private async Task LocalMigration(CancellationToken cancellationToken)
    {
        AclHelper.AllowChildItemCreation(_pathProvider.GetRootPath());
        await _nodeOperations.ForceRefreshLocalState();

        _logger.LogInformation("Loading V3-to-V4 tree index map");
        await _migratedNodeLookupService.LoadTrees(cancellationToken);
        // The counts are recorded before any file work, so they still appear in the summary if a
        // later step throws.
        _diagnosticsReporter.Stats.RemoteNodeCount = _migratedNodeLookupService.Count;
        _diagnosticsReporter.Stats.RalveRiaExtraEntries = _migratedNodeLookupService.RalveRiaExtraEntries;
        _diagnosticsReporter.Stats.DroppedLockers = _corruptedLockersManager.Count;

        if (_diagnosticsReporter.Stats.DroppedLockers > 0)
        {
            _logger.LogWarning(
                "Lockers dropped during tree load: {Count}. Their placeholders will fall to the unmapped path",
                _diagnosticsReporter.Stats.DroppedLockers);
        }

        // Name deconfliction runs before the special directories are initialized and before items
        // are moved.
        _reservedNameDeconflicter.Run();

        _logger.LogInformation("Initializing special directories");
        await _specialDirsHandler.Initialize();

        // The mover and the converter share this drive handle, and the finally block disposes it
        // on every exit, including the exceptions thrown below.
        var driveHandleReference = _pathProvider.GetSyncRootDriveHandle();
        try
        {
            var rootPath = _pathProvider.GetRootPath();
            // Root items are moved under "My Files" inside the root, and placeholder conversion
            // then runs on that same destination.
            var destination = rootPath.Combine("My Files");

            await _rootItemMover.Run(rootPath, driveHandleReference, destination, _diagnosticsReporter.Stats, _progressReporter.ReportMoveProgress, cancellationToken);
            _logger.LogInformation("Finished moving items");

            _logger.LogInformation("Starting placeholder conversion");
            await _placeholderConverter.Run(destination.ToString(), driveHandleReference, _diagnosticsReporter.Stats, _progressReporter.ReportConvertProgress, cancellationToken);

            // The convert run drains its full queue before returning; honour a
            // late Cancel() rather than running on to the syncroot-version write.
            cancellationToken.ThrowIfCancellationRequested();

            var stats = _diagnosticsReporter.Stats;
            // Any unconverted item, even one, throws before the version write, so the sync root
            // keeps its old version and the step becomes RetryNeeded.
            if (stats.UnconvertedItems > 0)
            {
                throw new MigrationIncompleteException(
                    $"Placeholder conversion left {stats.UnconvertedItems} item(s) unconverted " +
                    $"(conversion errors: {stats.ConversionErrors}, " +
                    $"directory enumeration errors: {stats.DirectoryEnumerationErrors}, " +
                    $"converted: {stats.ConvertedToV4} of {stats.V3Placeholders} V3 placeholders)");
            }

            _logger.LogInformation("Updating sync root version");
            try
            {
                await _syncRootRegistrar.UpdateSyncRoot();
            }
            catch (Exception updateEx)
            {
                // The user sees the error and a restart is requested before the wrapped exception
                // reaches StartMigration, which reports it as Failed.
                _messageBoxWrapper.ShowMigrationError(
                    $"Failed to update sync root after disconnect: {updateEx.Message}. The application will restart to retry.");
                _appRestarter.RequestRestart();
                throw new MigrationSyncRootUpdateException("Sync root update failed after disconnect during migration", updateEx);
            }
        }
        finally
        {
            driveHandleReference?.Dispose();
        }
    }

    /// <summary>
    /// These internal entry points run a single local step against the current stats and progress.
    /// They skip the ordering, ACL changes, lock release and diagnostics reporting that
    /// StartMigration performs.
    /// </summary>
    internal Task ConvertPlaceholders(string myFilesPath, SafeHandleReference? driveHandleReference, CancellationToken cancellationToken) =>
        _placeholderConverter.Run(myFilesPath, driveHandleReference, _diagnosticsReporter.Stats, _progressReporter.ReportConvertProgress, cancellationToken);

    internal void DeconflictReservedNames() => _reservedNameDeconflicter.Run();

    internal Task MoveItems(string rootPath, SafeHandleReference? driveHandleReference, string destination, CancellationToken cancellationToken) =>
        _rootItemMover.Run(LocalPath.Parse(rootPath), driveHandleReference, LocalPath.Parse(destination), _diagnosticsReporter.Stats, _progressReporter.ReportMoveProgress, cancellationToken);

    /// <summary>
    /// Switches to NlFileProvider mode and requests a restart; the cancellation token is not used.
    /// </summary>
    public async Task CompleteMigrationAndRestart(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Completing migration, switching to V4 mode and restarting");
        await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.NlFileProvider);
        _appRestarter.RequestRestart();
    }
}
