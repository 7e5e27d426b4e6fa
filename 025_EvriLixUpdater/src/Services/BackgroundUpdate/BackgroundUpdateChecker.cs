/*
 * Runs a periodic update check through the updater service client, starting only when
 * InitializeCheck is called. The R3 timer fires at once and then every
 * BackgroundUpdateCheckInterval on the default time provider. Each tick awaits CheckForUpdate,
 * which skips the service call when the forced-update flag is set or the build is a debug build.
 * Dispose ends the timer subscription, so no further checks start.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.Shared;
using R3;
using EvriLix.Updater.Constants;
using Microsoft.Extensions.Logging;
using FeatureConfig.Abstractions;
using System;
using System.Threading.Tasks;
using EvriLix.Updater;
using System.Threading;

namespace EvriLix.Updater.Services.BackgroundUpdate;

internal class BackgroundUpdateChecker : IBackgroundUpdateChecker, IDisposable
{
    private readonly IExceptionHandler<BackgroundUpdateChecker> _exceptionHandler;
    private readonly IUpdaterServiceClient _updaterServiceClient;
    private readonly ILogger<BackgroundUpdateChecker> _logger;
    private readonly IRuntimeInformation _runtimeInformation;
    private readonly ITimeProvidersSource _timeProviderSource;
    private readonly IFeatureConfig _featureConfig;

    /// <summary>
    /// Null until InitializeCheck runs. Dispose uses a null-conditional call, so disposing before
    /// InitializeCheck does nothing.
    /// </summary>
    private IDisposable? _checkForUpdateSubscription;

    public BackgroundUpdateChecker(
        IExceptionHandler<BackgroundUpdateChecker> exceptionHandler,
        IUpdaterServiceClient updaterServiceClient,
        ILogger<BackgroundUpdateChecker> logger,
        IRuntimeInformation runtimeInformation,
        ITimeProvidersSource timeProviderSource,
        IFeatureConfig featureConfig)
    {
        _updaterServiceClient = updaterServiceClient;
        _logger = logger;
        _runtimeInformation = runtimeInformation;
        _timeProviderSource = timeProviderSource;
        _exceptionHandler = exceptionHandler;
        _featureConfig = featureConfig;
    }

    public void InitializeCheck()
    {
        // A zero due time makes the first check run right after subscribing instead of one full
        // interval later.
        _checkForUpdateSubscription =
            Observable.Timer(TimeSpan.Zero, UpdaterConstants.BackgroundUpdateCheckInterval, _timeProviderSource.Default)
                .SelectAwait(async (_, ct) => await CheckForUpdate(ct))
                .SubscribeHandled(_exceptionHandler);
    }

    private async ValueTask CheckForUpdate(CancellationToken ct)
    {
        // When the flag is set, ForcedUpdateManager calls CheckForUpdates on its own path, so this
        // tick only logs and returns.
        if (await _featureConfig.GetUpdateIsForcedFlag())
        {
            _logger.LogInformation("Skipping background update check, because forced update is enabled.");
            return;
        }

        if (_runtimeInformation.IsDebug())
        {
            _logger.LogInformation("Skipping background update check, because its a debug app");
            return;
        }

        try
        {
            await _updaterServiceClient.CheckForUpdates();
        }
        catch (Exception e)
        {
            // Failures are logged as warnings and not rethrown, so a failed check costs only this
            // tick and the next interval tries again.
            _exceptionHandler.HandleAsWarning(e, "Automatic check for update failed.");
        }
    }

    public void Dispose()
    {
        _checkForUpdateSubscription?.Dispose();
    }
}
