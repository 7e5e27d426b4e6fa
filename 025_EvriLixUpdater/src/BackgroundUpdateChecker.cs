/*
 * Runs a periodic update check in the background. InitializeCheck starts a timer that fires at
 * once and then every BackgroundUpdateCheckInterval, which is one hour. Each tick awaits
 * CheckForUpdate, which asks the updater service client to check unless the forced-update flag is
 * set or the app is a debug build. Dispose ends the timer subscription, and nothing polls until
 * InitializeCheck has been called.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using FeatureConfig.Abstractions;
using R3;
using System.Runtime.InteropServices;

namespace EvriLix.Updater;

internal class BackgroundUpdateChecker : IBackgroundUpdateChecker, IDisposable
{
    private readonly IExceptionHandler<BackgroundUpdateChecker> _exceptionHandler;
    private readonly IUpdaterServiceClient _updaterServiceClient;
    private readonly ILogger<BackgroundUpdateChecker> _logger;
    private readonly IRuntimeInformation _runtimeInformation;
    private readonly ITimeProvidersSource _timeProviderSource;
    private readonly IFeatureConfig _featureConfig;
    private readonly IUpdaterState _updaterState;
    private IDisposable? _checkForUpdateSubscription;

    public BackgroundUpdateChecker(
        IExceptionHandler<BackgroundUpdateChecker> exceptionHandler,
        IUpdaterServiceClient updaterServiceClient,
        ILogger<BackgroundUpdateChecker> logger,
        IRuntimeInformation runtimeInformation,
        ITimeProvidersSource timeProviderSource,
        IFeatureConfig featureConfig,
        IUpdaterState updaterState)
    {
        _updaterServiceClient = updaterServiceClient;
        _logger = logger;
        _runtimeInformation = runtimeInformation;
        _timeProviderSource = timeProviderSource;
        _exceptionHandler = exceptionHandler;
        _featureConfig = featureConfig;
        _updaterState = updaterState;
    }

    /// <summary>
    /// A due time of TimeSpan.Zero makes the first check run right after this call rather than an
    /// hour later. The subscription is kept so that Dispose can stop the timer.
    /// </summary>
    public void InitializeCheck()
    {
        _checkForUpdateSubscription = Observable.Timer(TimeSpan.Zero, UpdaterConstants.BackgroundUpdateCheckInterval, _timeProviderSource.Default)
            .SelectAwait(async (_, ct) => await CheckForUpdate(ct))
            .SubscribeHandled(_exceptionHandler);
    }

    private async ValueTask CheckForUpdate(CancellationToken ct)
    {
        // When the forced flag is on, updating is left to ForcedUpdateBackgroundChecker and
        // ForcedUpdateManager, which act only in that case.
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
            // The operation is recorded before the service call, so the updater state names a
            // background check while that call runs.
            _updaterState.SetOperation(UpdaterOperation.BackgroundCheck);
            await _updaterServiceClient.CheckForUpdates();
        }
        catch (UpdaterStartSkippedException ex)
        {
            // A skipped start is expected and is only logged at information level. Every other
            // failure goes to the exception handler as a warning. Neither kind of failure inside
            // the try leaves this method.
            _logger.LogInformation("Skipping automatic check for update: {Reason}", ex.Message);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Automatic check for update failed.");
        }
    }

    public void Dispose()
    {
        _checkForUpdateSubscription?.Dispose();
    }
}
