/*
 * Polls the feature configuration for a forced update. When one is demanded, it switches the app
 * into the BlockingError state and publishes StartForcedUpdateMessage. The subscription is created
 * in the constructor, so polling starts as soon as the object is built and repeats every
 * REFRESH_TIME. Because Interval has no immediate tick, the first check comes one full interval
 * after construction. Dispose stops the polling.
 */
using R3;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.ApplicationState;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Exceptions;
using FeatureConfig.Abstractions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Updater.Services.ForcedUpdate;

internal class ForcedUpdateBackgroundChecker : IDisposable
{
    private readonly IExceptionHandler<ForcedUpdateBackgroundChecker> _exceptionHandler;
    private readonly ILogger<ForcedUpdateBackgroundChecker> _logger;
    private readonly IApplicationStateManager _appStateManager;
    private readonly IDisposable _forcedUpdateSubscription;
    private readonly IFeatureConfig _featureConfig;
    private readonly MediatR.IMediator _mediator;

    public ForcedUpdateBackgroundChecker(
        IExceptionHandler<ForcedUpdateBackgroundChecker> exceptionHandler,
        ILogger<ForcedUpdateBackgroundChecker> logger,
        IApplicationStateManager appStateManager,
        ITimeProvidersSource timeProviderSource,
        IFeatureConfig featureConfig,
        MediatR.IMediator mediator)
    {
        _exceptionHandler = exceptionHandler;
        _appStateManager = appStateManager;
        _featureConfig = featureConfig;
        _mediator = mediator;
        _logger = logger;

        _forcedUpdateSubscription =
            Observable
                .Interval(FeatureConfigConstants.REFRESH_TIME, timeProviderSource.Default)
                .SelectAwait(async (_, ct) => await CheckForForcedUpdate(ct))
                .SubscribeHandled(exceptionHandler);
    }

    private async ValueTask CheckForForcedUpdate(CancellationToken ct)
    {
        try
        {
            // Once the state is BlockingError, later ticks return here. The state change and
            // StartForcedUpdateMessage therefore happen once per entry into that state, not on
            // every tick.
            if (_appStateManager.CurrentState == AppState.BlockingError)
            {
                return;
            }

            if (await _featureConfig.GetUpdateIsForcedFlag() == false)
            {
                return;
            }

            _logger.LogInformation("Activating force-update screens");
            // The state change is awaited before publishing, so the forced-update flow starts only
            // after it completes.
            await _appStateManager.ChangeStateWhenAll(AppState.BlockingError);

            _logger.LogInformation("Starting force-update flow");
            await _mediator.Publish(new Shared.Data.Messages.Update.StartForcedUpdateMessage());
        }
        catch (Exception ex)
        {
            // Failures are logged as warnings and swallowed, so a failing config read, state
            // change or publish costs only this tick.
            _exceptionHandler.HandleAsWarning(ex, "Force update background check failed.");
        }
    }

    public void Dispose()
    {
        _forcedUpdateSubscription.Dispose();
    }
}
