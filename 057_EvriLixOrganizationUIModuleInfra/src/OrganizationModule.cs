using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Core.Contracts;
using EvriLix.Core.Modules;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.OrganizationUI.ModuleInfra
{
    /// <summary>
    /// The organization UI's module: its initializer, and the tray's invitation services that the
    /// invitation screens call. The host registers OrganizationRequestService, which the tray calls,
    /// with its other gRPC services.
    /// </summary>
    public class OrganizationModule : EvriLixModuleWithIpc
    {
        public OrganizationModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter) { }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            builder.RegisterType<OrganizationModuleInitializer>()
                .As<IClientAppModuleInitializer>()
                .SingleInstance();
        }

        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            builder.RegisterGrpcServiceType<Services.ClientGrpcOrganizationEventsBroadcaster>();
        }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            builder.RegisterClientOfType<IOrganizationInvitationAcceptService>(ipcClientRouter);
            builder.RegisterClientOfType<IOrganizationInvitationDeclineService>(ipcClientRouter);
        }
    }
}
