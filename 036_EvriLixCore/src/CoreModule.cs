/*
 * Autofac module that registers the core services, mostly as singletons, along with the Windows
 * toast and survey components. Registrations marked AutoActivate are built when the container is
 * built rather than on first resolve. The nested V3, V4 and Migration modules each run these
 * registrations and then add a failure-manager variant. V4 also adds the init-chain and
 * reconciliation operations and the sync-blocked notification pieces, so a host loads one of these
 * modules.
 */
using Autofac;
using FeatureConfig.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Core;

public class CoreModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // One shared instance serves both connectivity-manager interfaces. AutoActivate creates it
        // at container build, so its network subscriptions start without anything resolving it.
        builder.RegisterType<ConnectivityManager>()
            .As<IConnectivityManager>()
            .As<EvriLix.Shared.Contracts.Core.IConnectivityManager>()
            .SingleInstance()
            .AutoActivate();

        builder.RegisterType<ConnectivityChecker>()
            .As<IConnectivityChecker>()
            .SingleInstance();

        builder.RegisterType<WindowsNetworkStatusNotifier>()
            .As<INetworkStatusNotifier>()
            .SingleInstance();

        builder.RegisterType<MessageBoxWrapper>()
            .As<IMessageBoxWrapper>()
            .SingleInstance();

        // Registered only as itself, so nothing has to resolve it. AutoActivate is what creates
        // it.
        builder.RegisterType<UnobservedTaskExceptionsWatcher>()
            .SingleInstance()
            .AutoActivate();

        // Not auto-activated, so its one-minute counter-reset timer starts when it is first
        // resolved.
        builder.RegisterType<AppRestarter>()
            .As<IAppRestarter>()
            .SingleInstance();

        // AsImplementedInterfaces exposes the single instance under every interface the class
        // implements.
        builder.RegisterType<Services.RestartService>()
            .AsImplementedInterfaces()
            .SingleInstance();

        RegisterWindowsToastComponents(builder);

        // At container build the factory resolves the logger factory and HTTP client and builds
        // the feature config once. Only the built config is registered, not the registrar.
        builder.Register(ctx =>
                new FeatureConfigRegistrar(
                    ctx.Resolve<ILoggerFactory>(),
                    ctx.Resolve<DefaultHttpClient>()).CreateFeatureConfig())
            .AutoActivate()
            .As<IFeatureConfig>()
            .SingleInstance();
    }

    private static void RegisterWindowsToastComponents(ContainerBuilder builder)
    {
        builder.RegisterType<WindowsToastSender>()
            .As<IWindowsToastSender>()
            .SingleInstance();

        builder.RegisterType<WindowsToastPresenter>()
            .As<IToastPresenter>()
            .SingleInstance();

        builder.RegisterType<NotificationBatcher>()
            .As<INotificationBatcher>()
            .SingleInstance();

        builder.RegisterType<UserNotificationService>()
            .As<IUserNotificationService>()
            .SingleInstance();

        builder.RegisterType<WindowsToastNotifier>()
            .As<IWindowsToastNotifier>()
            .SingleInstance();

        builder.RegisterType<WindowsToastManager>()
            .As<IWindowsToastManager>()
            .SingleInstance();

        // Two handlers share IWindowsToastHandler. Resolving the collection yields both, while
        // resolving one yields the last registered.
        builder.RegisterType<OpenAppToastHandler>()
            .As<IWindowsToastHandler>()
            .SingleInstance();

        builder.RegisterType<EvriLix.Core.Services.NPS.NpsToastHandler>()
            .As<IWindowsToastHandler>()
            .SingleInstance();

        // Schedules the survey toast on the key pair messages and withdraws it on sign-out.
        builder.RegisterType<EvriLix.Core.Services.NPS.NpsToastManager>()
            .AsImplementedInterfaces()
            .SingleInstance();

        // The survey form: the handler of the NpsFormRequested that a click on the survey toast publishes, a fresh
        // form for each click.
        builder.RegisterType<EvriLix.UI.NPS.ViewModels.NpsFeedbackFromDialogViewModel>()
            .As<INotificationHandler<EvriLix.Shared.Data.Messages.NpsFormRequested>>();
    }

    public class V3 : CoreModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // AsImplementedInterfaces also registers it as the notification handler for
            // InitChainFinishedMessage.
            builder.RegisterType<FailureManager>().AsImplementedInterfaces().SingleInstance();
        }
    }

    public class V4 : CoreModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<FailureManagerV4>().AsImplementedInterfaces().SingleInstance();

            // The same single instance is reachable as itself and as the InitChainFinishedMessage
            // handler.
            builder.RegisterType<InitChainObservableOperation>()
                .As<INotificationHandler<InitChainFinishedMessage>>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<ReconciliationObservableOperation>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<FileSyncBlockedNotificationComposer>()
                .As<INotificationComposer>()
                .SingleInstance();

            builder.RegisterType<UnsyncableFilesNotifier>()
                .As<IUnsyncableFilesNotifier>()
                .SingleInstance();

            builder.RegisterType<ExplorerErrorBadgeService>()
                .As<IExplorerErrorBadgeService>()
                .SingleInstance();
        }
    }

    public class Migration : CoreModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // Same failure-manager registration as V3.
            builder.RegisterType<FailureManager>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
