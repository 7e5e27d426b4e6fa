/*
 * Handles the force_update_retry toast action by showing the main window and restarting the
 * forced-update flow with StartForcedUpdateMessage.
 */
using MediatR;
using EvriLix.Shared.Contracts.Core;
using FeatureConfig.Abstractions;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using System.Threading.Tasks;

namespace EvriLix.Updater.Services.ForcedUpdate.ToastHandlers;

internal class ForcedUpdateRetryToastHandler : IWindowsToastHandler
{
    private readonly IMediator _mediator;
    private readonly IFeatureConfig _featureConfig;
    private readonly IMainWindowService _mainWindowService;

    public ForcedUpdateRetryToastHandler(IMediator mediator, IFeatureConfig featureConfig, IMainWindowService mainWindowService)
    {
        _mediator = mediator;
        _featureConfig = featureConfig;
        _mainWindowService = mainWindowService;
    }

    public bool CanHandle(string actionLabel)
    {
        return actionLabel == "force_update_retry";
    }

    public async Task Handle()
    {
        // If the forced flag was turned off after the toast appeared, the action does nothing.
        if (await _featureConfig.GetUpdateIsForcedFlag() == false)
        {
            return;
        }

        _mainWindowService.ShowWindow();
        // ForcedUpdateManager ignores this message while an earlier run is still in progress.
        await _mediator.Publish(new StartForcedUpdateMessage());
    }
}
