using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared;

/// <summary>
/// Periodically checks if a migration mode switch is needed.
///
/// When a mismatch between the current and the needed mode is found, the app
/// restarts into the correct mode. A switch from V3 to Migration first disables
/// reconciliation, pauses jobs and waits until no jobs are left.
/// </summary>
internal class MigrationModeBackgroundChecker : IMigrationModeBackgroundChecker
{
    private readonly IMigrationModeResolver _migrationModeResolver;
    private readonly IJobManager _jobManager;
    private readonly IReconcileInitiator _reconcileInitiator;
    private readonly IExceptionHandler<MigrationModeBackgroundChecker> _exceptionHandler;
    private readonly ILogger<MigrationModeBackgroundChecker> _logger;
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private IDisposable? _subscription;
    /// <summary>
    /// While set, every later tick skips the remote check and only tests whether jobs have drained;
    /// it is cleared when the drained check finds that no switch is needed any more.
    /// </summary>
    private volatile bool _migrationPending;

    private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(10);

    public MigrationModeBackgroundChecker(
        IMigrationModeResolver migrationModeResolver,
        IJobManager jobManager,
        IReconcileInitiator reconcileInitiator,
        IExceptionHandler<MigrationModeBackgroundChecker> exceptionHandler,
        ILogger<MigrationModeBackgroundChecker> logger,
        ITimeProvidersSource timeProvidersSource,
        IAppSettingsRepository appSettingsRepository)
    {
        _migrationModeResolver = migrationModeResolver;
        _jobManager = jobManager;
        _reconcileInitiator = reconcileInitiator;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _timeProvidersSource = timeProvidersSource;
        _appSettingsRepository = appSettingsRepository;
    }

    public void Start()
    {
        // A second Start call keeps the existing subscription instead of adding another timer.
        if (_subscription is not null)
        {
            return;
        }

        if (_appSettingsRepository.IsMigrationDisabled())
        {
            _logger.LogInformation("Migration background checker disabled via appsettings");
            return;
        }

        _logger.LogInformation(
            "Starting periodic migration mode check (every {Interval})",
            CheckInterval
        );

        // Each tick awaits CheckMigrationMode before the next is handled, so checks run one at a
        // time on the default time provider's clock; the first check comes one interval (10
        // minutes) after Start.
        _subscription = Observable
            .Interval(CheckInterval, _timeProvidersSource.Default)
            .SelectAwait((_, ct) => CheckMigrationMode(ct))
            .SubscribeHandled(_exceptionHandler);
    }

    private async ValueTask CheckMigrationMode(CancellationToken ct)
    {
        try
        {
            // After a V3 to Migration switch has begun, later ticks go straight to the drain
            // check, so a restart happens on the first tick with zero jobs.
            if (_migrationPending)
            {
                await RestartWhenDrained(ct);
                return;
            }

            _logger.LogDebug("Running periodic migration mode check");

            var neededMode = await _migrationModeResolver.CheckForModeSwitch(ct);
            if (neededMode is null)
            {
                return;
            }

            var currentMode = AppModeReader.GetAppMode();
            // Only the V3 to Migration switch waits for jobs; every other mismatch restarts at
            // once through the resolver.
            if (
                currentMode == AppRuntimeMode.V3
                && neededMode is AppRuntimeMode.Migration
            )
            {
                await HandleGracefulV3ToMigration(ct);
                return;
            }

            // This runs CheckForModeSwitch again, so the remote state is fetched a second time and
            // may no longer call for a switch.
            await _migrationModeResolver.ResolveModeAndRestartIfNeeded(ct);
        }
        catch (Exception exception)
        {
            // Exceptions are caught here so one failed tick does not end the interval
            // subscription.
            _exceptionHandler.HandleAsWarning(
                exception,
                "Periodic migration mode check failed"
            );
        }
    }

    private async ValueTask HandleGracefulV3ToMigration(CancellationToken ct)
    {
        // The flag is set before the awaits, so if pausing throws, later ticks still resume the
        // drain.
        _migrationPending = true;
        _reconcileInitiator.Disable();
        await _jobManager.Pause();

        _logger.LogInformation(
            "V3 to Migration switch detected, reconciliation disabled and jobs paused"
        );

        await RestartWhenDrained(ct);
    }

    private async ValueTask RestartWhenDrained(CancellationToken ct)
    {
        // Disabled again on every drain check, including ticks that come after the flag was set.
        _reconcileInitiator.Disable();

        var jobsCount = _jobManager.JobsCount;
        if (jobsCount > 0)
        {
            _logger.LogInformation(
                "Migration pending, waiting for {JobsCount} jobs to finish before restarting",
                jobsCount
            );
            // With jobs still running no restart is requested; the next tick checks again.
            return;
        }

        _logger.LogInformation("No jobs in progress, proceeding with migration mode switch");
        if (!await _migrationModeResolver.ResolveModeAndRestartIfNeeded(ct))
        {
            // The remote state no longer asks for the switch, so the work stopped for it resumes.
            _migrationPending = false;
            _reconcileInitiator.Enable();
            await _jobManager.Resume();
        }
    }
}
