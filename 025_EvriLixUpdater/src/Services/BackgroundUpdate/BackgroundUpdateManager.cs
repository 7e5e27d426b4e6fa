/*
 * Turns the updater's finished, shutdown-requested and reboot-requested notifications into
 * background-update messages and toasts when no forced update is active. Each handler reads the
 * forced flag first. When the flag is set, ForcedUpdateManager acts on the same notification and
 * this class returns. Otherwise the handler republishes a background-specific message through
 * MediatR and then shows the matching toast.
 */
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Core;
using FeatureConfig.Abstractions;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Updater.Services.BackgroundUpdate;

public class BackgroundUpdateManager :
    INotificationHandler<AppUpdateFinishedMessage>,
    INotificationHandler<AppUpdateShutdownRequestedMessage>,
    INotificationHandler<AppUpdateSystemRebootRequestedMessage>
{
    private readonly IWindowsToastNotifier _toastNotifier;
    private readonly IFeatureConfig _featureConfig;
    private readonly IMediator _mediator;

    public BackgroundUpdateManager(
        IWindowsToastNotifier toastNotifier,
        IFeatureConfig featureConfig,
        IMediator mediator)
    {
        _toastNotifier = toastNotifier;
        _featureConfig = featureConfig;
        _mediator = mediator;
    }

    public async Task Handle(AppUpdateFinishedMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken))
        {
            return;
        }

        // The publish is awaited before the toast, so if a handler of the new message throws, no
        // toast is shown.
        await _mediator.Publish(new BackgroundUpdateFinishedMessage(), cancellationToken);

        _toastNotifier.ShowBackgroundUpdateAppRestartToast();
    }

    public async Task Handle(AppUpdateShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken))
        {
            return;
        }

        await _mediator.Publish(new BackgroundUpdateAppShutdownRequestedMessage(), cancellationToken);

        _toastNotifier.ShowBackgroundUpdateAppShutdownToast();
    }

    public async Task Handle(AppUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken))
        {
            return;
        }

        await _mediator.Publish(new BackgroundUpdateSystemRebootRequestedMessage(), cancellationToken);

        _toastNotifier.ShowBackgroundUpdateSystemRebootToast();
    }
}
