using Autofac;
using Melranex.Communication.Ipc.Helpers;
using Melranex.Communication.Ipc.Routing.Client;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.AnalyticsUI.Services;
using EvriLix.Core.Contracts;
using EvriLix.Core.Modules;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.AnalyticsUI.ModuleInfra;

public class AnalyticsModule : EvriLixModuleWithIpc
{
    public AnalyticsModule(MelranexGrpcClientRouter melranexGrpcClientRouter) : base(melranexGrpcClientRouter)
    {
    }

    protected override void RegisterTypes(ContainerBuilder builder)
    {
        builder.RegisterType<AnalyticsModuleInitializer>()
              .As<IClientAppModuleInitializer>()
              .SingleInstance();

        // One shared instance, so every service that injects IAnalyticsService uses the same gRPC
        // client and settings manager.
        builder.RegisterType<AnalyticsService>()
              .As<IAnalyticsService>()
              .SingleInstance();
    }

    /// <summary>
    /// This module hosts no gRPC services and only acts as a client.
    /// </summary>
    protected override void RegisterGrpcServices(ContainerBuilder builder)
    {
    }

    protected override void RegisterGrpcClients(ContainerBuilder builder, MelranexGrpcClientRouter melranexGrpcClientRouter)
    {
        // Routes IAnalyticsTrayGrpcService calls through the router passed to the constructor.
        builder.RegisterClientOfType<IAnalyticsTrayGrpcService>(melranexGrpcClientRouter);
    }
}
