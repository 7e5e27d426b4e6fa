/*
 * Autofac module that wires the analytics UI into the container. It registers the module
 * initializer and the analytics service as single shared instances and registers no gRPC services
 * of its own. It also registers IPC clients for the tray analytics service and for the topic event
 * services, so other code can resolve them. The routing IPC client given to the constructor goes
 * to the base class, and the gRPC-client hook receives a router from which each client is built.
 */
using Autofac;
using Melranex.Communication.Ipc.Helpers;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.AnalyticsUI.Services;
using EvriLix.Core.Contracts;
using EvriLix.Core.Modules;
using EvriLix.Data.Client.Contracts;
using EvriLix.Core.Topics.AccountManagement;
using EvriLix.Core.Topics.AccountSettings;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.Topics.BusinessInvite;
using EvriLix.Core.Topics.Feedback;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Core.Topics.ForceUpdate;
using EvriLix.Core.Topics.KeyChainIdentityMigration;
using EvriLix.Core.Topics.LockerMigration;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.Topics.UserJourney;
using EvriLix.Core.Topics.UserOnboarding;
using EvriLix.Core.Wrappers;
using EvriLix.Core.Topics.Restoration;
using EvriLix.Core.Topics.AppLifecycle;
using EvriLix.Core.Topics.Sync;

namespace EvriLix.AnalyticsUI.ModuleInfra;

public class AnalyticsModule : EvriLixModuleWithIpc
{
    public AnalyticsModule(ChainableRoutingIpcClient melranexGrpcClientRouter) : base(melranexGrpcClientRouter)
    {
    }

    protected override void RegisterTypes(ContainerBuilder builder)
    {
        // SingleInstance makes every resolution of IClientAppModuleInitializer from this
        // registration return the same initializer, so the flag its Initialize sets lives on that
        // one object.
        builder.RegisterType<AnalyticsModuleInitializer>()
              .As<IClientAppModuleInitializer>()
              .SingleInstance();

        // One AnalyticsService is shared by every consumer that resolves IAnalyticsService from
        // this container, so its tray client and settings manager are resolved once.
        builder.RegisterType<AnalyticsService>()
              .As<IAnalyticsService>()
              .SingleInstance();
    }

    /// <summary>
    /// Left empty, so this module registers no gRPC services and only adds clients.
    /// </summary>
    protected override void RegisterGrpcServices(ContainerBuilder builder)
    {
    }

    protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient melranexGrpcClientRouter)
    {
        // AnalyticsService depends on this client, and every event that passes its share-stats
        // check goes out through it.
        builder.RegisterClientOfType<IAnalyticsTrayGrpcService>(melranexGrpcClientRouter);
        RegisterAnalyticsTopicServices(builder, melranexGrpcClientRouter);
    }

    /// <summary>
    /// Registers one routed client per topic event interface; each new topic needs its own line
    /// here using the same router.
    /// </summary>
    private void RegisterAnalyticsTopicServices(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
    {
        builder.RegisterClientOfType<IFileEventsWrapper>(ipcClientRouter);
        builder.RegisterClientOfType<ICloudFileEventsService>(ipcClientRouter);
        
        builder.RegisterClientOfType<ILockerEventsWrapper>(ipcClientRouter);
        builder.RegisterClientOfType<IUserOnboardingLockerEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IUserJourneyEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IAccountSettingsEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IForceUpdateEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IBusinessInviteEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<ILockerShareEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IShareLockerViaLinkEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IKeyChainIdentityMigrationEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IAuthEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<ICloudLockerEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<ILockerMigrationEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IAccountManagementEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IUserOnboardingEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IRecoveryKeyEventsWrapper>(ipcClientRouter);
        builder.RegisterClientOfType<IAppLifecycleEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IRestorationEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<ISyncEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IFeedbackEventsService>(ipcClientRouter);
        builder.RegisterClientOfType<IShareFileViaLinkEventsService>(ipcClientRouter);
    }
}
