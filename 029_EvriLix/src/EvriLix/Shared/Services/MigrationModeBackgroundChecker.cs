/*
 * Polls every ten minutes to learn whether the remote state asks the app to change its runtime
 * mode, and carries out the switch. A plain switch goes straight to the resolver. A switch from V3
 * into Migration is handled gracefully: reconciliation is disabled and jobs are paused, then the
 * restart waits until no jobs remain. The _migrationPending flag carries that waiting state across
 * ticks, so later ticks only retry the drained restart. If the resolver then reports that no
 * restart happened, reconciliation and jobs are resumed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Extensions;
using EvriLix.Shared.Services.AppSettings;
using R3;

namespace EvriLix.Shared.Services;

internal class MigrationModeBackgroundChecker : IMigrationModeBackgroundChecker
{
    private readonly IMigrationModeResolver _migrationModeResolver;
    private readonly IJobManager _jobManager;
    private readonly IReconcileInitiator _reconcileInitiator;
    private readonly IExceptionHandler<MigrationModeBackgroundChecker> _exceptionHandler;
    private readonly ILogger<MigrationModeBackgroundChecker> _logger;
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly IAppSettingsRepository _appSettingsRepository;

    /// <summary>
    /// Stays null until a successful Start, so a non-null value marks the checker as already
    /// running.
    /// </summary>
    private IDisposable? _subscription;
    /// <summary>
    /// Read and written from interval ticks that may run on different threads, hence volatile. Once
    /// set, ticks skip the mode query and only retry the restart.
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
        // Repeated Start calls do not create a second interval.
        if (_subscription != null)
        {
            return;
        }

        // No subscription is made here, so _subscription stays null and a later Start reads the
        // setting again.
        if (_appSettingsRepository.IsMigrationDisabled())
        {
            _logger.LogInformation("Migration background checker disabled via appsettings");
            return;
        }

        _logger.LogInformation("Starting periodic migration mode check (every {Interval})", CheckInterval);

        // Ticks come from the injected time provider, so the ten-minute interval follows whatever
        // clock that source supplies. Each tick runs one awaited check.
        _subscription = Observable.Interval(CheckInterval, _timeProvidersSource.Default)
            .SelectAwait(async (_, ct) => await CheckMigrationMode(ct))
            .SubscribeHandled(_exceptionHandler);
    }

    private async ValueTask CheckMigrationMode(CancellationToken ct)
    {
        try
        {
            // While a V3-to-Migration switch is waiting for jobs to drain, the mode is not queried
            // again; only the drain check runs.
            if (_migrationPending)
            {
                await RestartWhenDrained(ct);
                return;
            }

            _logger.LogDebug("Running periodic migration mode check");

            var state = await _migrationModeResolver.CheckForModeSwitch(ct);

            // Null means there is no mode switch to act on.
            if (state is null)
            {
                return;
            }

            // Only the V3-to-Migration direction gets the drain-first treatment. Every other
            // switch goes straight to the resolver.
            if (AppModeReader.GetAppMode() == AppRuntimeMode.V3 && state is AppRuntimeMode.Migration)
            {
                await HandleGracefulV3ToMigration(ct);
                return;
            }

            // The catch below turns any failure into a warning, so no exception escapes the tick
            // into the interval stream.
            await _migrationModeResolver.ResolveModeAndRestartIfNeeded(ct);
        }
        catch (Exception ex)
        {
            // Log as warning; don't fail - this is a background check
            _exceptionHandler.HandleAsWarning(ex, "Periodic migration mode check failed");
        }
    }

    private async ValueTask HandleGracefulV3ToMigration(CancellationToken ct)
    {
        // The flag is set before the awaits, so a tick that overlaps this one takes the pending
        // branch instead of starting the switch again.
        _migrationPending = true;
        _reconcileInitiator.Disable();
        await _jobManager.Pause();
        _logger.LogInformation(
            "V3 to Migration switch detected, reconciliation disabled and jobs paused");
        await RestartWhenDrained(ct);
    }

    private async ValueTask RestartWhenDrained(CancellationToken ct)
    {
        // Disabled again on every retry, so reconciliation stays off for the whole time the switch
        // is pending.
        _reconcileInitiator.Disable();

        var jobsCount = _jobManager.JobsCount;
        // For example, with 3 jobs still running this tick only logs. The next check comes one
        // interval later, ten minutes on.
        if (jobsCount > 0)
        {
            _logger.LogInformation(
                "Migration pending, waiting for {JobsCount} jobs to finish before restarting", jobsCount);
            return;
        }

        _logger.LogInformation("No jobs in progress, proceeding with migration mode switch");
        // A false result means no restart took place. The pending state is cleared and the paused
        // work is resumed; on true the flag stays set.
        if (!await _migrationModeResolver.ResolveModeAndRestartIfNeeded(ct))
        {
            // The remote state no longer asks for the switch, so the work stopped for it resumes.
            _migrationPending = false;
            _reconcileInitiator.Enable();
            await _jobManager.Resume();
        }
    }
}
