/*
 * Turns updater outcome messages into background-update messages and toasts, but only while the
 * forced-update flag is off; ForcedUpdateManager handles the same three messages when the flag is
 * on. Each handler rereads the flag, publishes its background-specific message through MediatR and
 * then shows the matching toast.
 */
using FeatureConfig.Abstractions;
using MediatR;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Updater;

public class BackgroundUpdateManager : INotificationHandler<AppUpdateFinishedMessage>,
                                       INotificationHandler<AppUpdateShutdownRequestedMessage>,
                                       INotificationHandler<AppUpdateSystemRebootRequestedMessage>
{
    private readonly IWindowsToastNotifier _toastNotifier;
    private readonly IFeatureConfig _featureConfig;
    private readonly IMediator _mediator;

    public BackgroundUpdateManager(IWindowsToastNotifier toastNotifier, IFeatureConfig featureConfig, IMediator mediator)
    {
        _toastNotifier = toastNotifier;
        _featureConfig = featureConfig;
        _mediator = mediator;
    }

    public async Task Handle(AppUpdateFinishedMessage notification, CancellationToken cancellationToken)
    {
        // The background message is awaited before the toast is shown, so if a handler of that
        // message throws, no toast appears. The two handlers below keep the same order.
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken)) return;
        await _mediator.Publish(new BackgroundUpdateFinishedMessage(), cancellationToken);
        _toastNotifier.ShowBackgroundUpdateAppRestartToast();
    }

    public async Task Handle(AppUpdateShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken)) return;
        await _mediator.Publish(new BackgroundUpdateAppShutdownRequestedMessage(), cancellationToken);
        _toastNotifier.ShowBackgroundUpdateAppShutdownToast();
    }

    public async Task Handle(AppUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken)) return;
        await _mediator.Publish(new BackgroundUpdateSystemRebootRequestedMessage(), cancellationToken);
        _toastNotifier.ShowBackgroundUpdateSystemRebootToast();
    }
}
