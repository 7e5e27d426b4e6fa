/*
 * Registers the organization feature's services, event handlers, share email validators and gRPC
 * endpoints in an Autofac container, and builds one outbound gRPC client on the IPC router passed
 * to the constructor. The base class receives that router, and RegisterGrpcClients is handed it
 * again when the client is created. Every type in RegisterTypes is exposed only through its
 * interfaces and as a single instance. Consumers therefore depend on contracts, and they all share
 * one object per container. This matters for OrganizationGroupsManager, whose cached group list is
 * read by the tray gRPC service and changed by its notification handlers.
 */
using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Core.Contracts;
using EvriLix.Core.Modules;
using EvriLix.Organization.Api;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.EventHandlers;
using EvriLix.Organization.Services;
using EvriLix.Organization.Services.UserEmailValidators;

namespace EvriLix.Organization
{
    public class OrganizationModule : EvriLixModuleWithIpc
    {
        public OrganizationModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter) { }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            builder.RegisterType<OrganizationApiClient>()
                .AsImplementedInterfaces()
                .SingleInstance();
            // OrganizationGroupsManager implements several MediatR INotificationHandler<T>
            // interfaces. AsImplementedInterfaces registers it under those too, so a mediator
            // resolving handlers from this container reaches the same singleton that holds the
            // cached groups.
            builder.RegisterType<OrganizationGroupsManager>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<MasterPasswordEnteredHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UserKeyChainCreatedHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UserKeyChainUnlockedHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();
            // B2BLegacyUserEmailValidator is resolvable only as IShareEmailValidator, not as its
            // concrete type.
            builder.RegisterType<B2BLegacyUserEmailValidator>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<B2BUserEmailValidator>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<OrganizationInviteProcessor>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<OrganizationItemService>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<OrganizationSettingsService>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<OrganizationUsersService>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<RootFolderGuard>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<RootFolderItemService>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<UserOrganizationManager>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        /// <summary>
        /// The groups, settings, info and users services shown in this module each implement
        /// IGrpcService&lt;T&gt; next to the contract interface they serve.
        /// </summary>
        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            builder.RegisterGrpcServiceType<OrganizationInvitationAcceptService>();
            builder.RegisterGrpcServiceType<OrganizationInvitationDeclineService>();
            builder.RegisterGrpcServiceType<OrganizationGroupsTrayGrpcService>();
            builder.RegisterGrpcServiceType<OrganizationSettingsGrpcService>();
            builder.RegisterGrpcServiceType<OrganizationInfoGrpcService>();
            builder.RegisterGrpcServiceType<OrganizationUsersGrpcService>();
        }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            // The broadcaster is injected into OrganizationGroupsManager, which uses it to push
            // changed group lists to the client.
            builder.RegisterClientOfType<IClientGrpcOrganizationEventsBroadcaster>(ipcClientRouter);
        }
    }
}
