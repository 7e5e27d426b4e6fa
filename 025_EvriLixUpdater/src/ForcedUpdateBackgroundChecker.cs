/*
 * Polls the forced-update flag on a fixed interval from construction until Dispose. When the flag
 * is set, it moves the app into the UpdateInstalling state and publishes StartForcedUpdateMessage,
 * which ForcedUpdateManager handles. Observable.Interval waits one full interval before the first
 * poll.
 */
using FeatureConfig.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Updater;

internal class ForcedUpdateBackgroundChecker : IDisposable
{
    private readonly IExceptionHandler<ForcedUpdateBackgroundChecker> _exceptionHandler;
    private readonly ILogger<ForcedUpdateBackgroundChecker> _logger;
    private readonly IApplicationStateManager _appStateManager;
    private readonly IDisposable _forcedUpdateSubscription;
    private readonly IFeatureConfig _featureConfig;
    private readonly IUpdaterState _updaterState;
    private readonly IMediator _mediator;

    public ForcedUpdateBackgroundChecker(IExceptionHandler<ForcedUpdateBackgroundChecker> exceptionHandler, ILogger<ForcedUpdateBackgroundChecker> logger, IApplicationStateManager appStateManager, ITimeProvidersSource timeProviderSource, IFeatureConfig featureConfig, IUpdaterState updaterState, IMediator mediator)
    {
        _exceptionHandler = exceptionHandler;
        _appStateManager = appStateManager;
        _featureConfig = featureConfig;
        _updaterState = updaterState;
        _mediator = mediator;
        _logger = logger;

        // The subscription starts in the constructor, so polling needs no separate start call,
        // unlike BackgroundUpdateChecker.
        _forcedUpdateSubscription = Observable.Interval(FeatureConfigConstants.FORCED_UPDATE_POLL_INTERVAL, timeProviderSource.Default)
            .SelectAwait(async (_, ct) => await CheckForForcedUpdate(ct))
            .SubscribeHandled(exceptionHandler);
    }

    private async ValueTask CheckForForcedUpdate(CancellationToken ct)
    {
        try
        {
            _updaterState.SetOperation(UpdaterOperation.ForcedUpdateCheck);

            // Once the app is in UpdateInstalling, later polls stop here, so the flow is not
            // started again while it is under way. The operation above is still recorded on every
            // poll.
            if (_appStateManager.CurrentState == AppState.UpdateInstalling) return;

            if (!await _featureConfig.GetUpdateIsForcedFlag()) return;

            _logger.LogInformation("Activating force-update screens");
            // The state change is awaited before the message is published, so the force-update
            // screens are active before the flow starts.
            await _appStateManager.ChangeStateWhenAll(AppState.UpdateInstalling);
            _logger.LogInformation("Starting force-update flow");
            await _mediator.Publish(new StartForcedUpdateMessage());
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Force update background check failed.");
        }
    }

    public void Dispose()
    {
        _forcedUpdateSubscription.Dispose();
    }
}
