/*
 * Autofac module that wires up the share feature. It exposes four tray gRPC services and registers
 * a client for share event broadcasts over the IPC router. It also registers every service as a
 * single instance. The two request aggregators and three notification processors are each
 * registered under a shared interface, so Autofac hands consumers that take an array, such as the
 * create service's IShareRequestAggregator[], all of them in registration order.
 */
using Autofac;
using EvriLix.Core.Enums;
using EvriLix.Core.Modules;
using EvriLix.Core.Contracts;
using MediatR;
using EvriLix.Data.Enums;
using EvriLix.Share.Api;
using EvriLix.Share.Contracts;
using EvriLix.Share.Handlers;
using EvriLix.Share.Helpers;
using EvriLix.Share.Services;
using EvriLix.Share.Services.Aggregators;
using EvriLix.Share.Services.Grpc;
using EvriLix.Core.Extensions;
using EvriLix.Share.Services.NotificationProcessors;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;

namespace EvriLix.Share
{
    public class ShareModule : EvriLixModuleWithIpc
    {
        /// <summary>
        /// The IPC router goes to the base module, which passes it to RegisterGrpcClients.
        /// </summary>
        public ShareModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter)
        {
        }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            // Every type here is a single instance, so any state a service keeps lasts for the
            // container's lifetime.
            RegisterSingleInstance(builder);
        }

        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            // These services are exposed to other processes through the gRPC registration
            // extension.
            builder.RegisterGrpcServiceType<ShareCreateTrayGrpcService>();
            builder.RegisterGrpcServiceType<ShareProcessTrayGrpcService>();
            builder.RegisterGrpcServiceType<ShareStatusTrayGrpcService>();
            builder.RegisterGrpcServiceType<LockerPermissionsGrpcService>();
        }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            // Share event broadcasts go out through the IPC router given to the module.
            builder.RegisterClientOfType<IClientGrpcShareEventsBroadcaster>(ipcClientRouter);
        }

        static private void RegisterSingleInstance(ContainerBuilder builder)
        {
            builder.RegisterType<ShareApiClient>().As<IShareApiClient>().SingleInstance();
            builder.RegisterType<LockerPermissionsApiClient>().As<ILockerPermissionsApiClient>().SingleInstance();
            // As a single instance, this validator keeps one ICurrentUser but reads its User on
            // every call.
            builder.RegisterType<B2CUserEmailValidator>().As<IShareEmailValidator>().SingleInstance();
            builder.RegisterType<LockerShareProcessService>()
                .As<ILockerShareProcessService>()
                .SingleInstance();
            builder.RegisterType<LockerShareStatusService>()
                .As<ILockerShareStatusService>()
                .SingleInstance();
            builder.RegisterType<SharableItemDataConverter>()
                .As<ISharableItemDataConverter>()
                .SingleInstance();
            builder.RegisterType<ShareKeysRetriever>()
                .As<IShareKeysRetriever>()
                .SingleInstance();
            builder.RegisterType<ShareFileViaLinkService>()
                .As<IShareFileViaLinkService>()
                .SingleInstance();
            builder.RegisterType<ShareLockerViaLinkService>()
                .As<IShareLockerViaLinkService>()
                .SingleInstance();
            builder.RegisterType<ShareTermsAndConditionsService>()
                .As<IShareTermsAndConditionsService>()
                .SingleInstance();

            // Share requests aggregators
            builder.RegisterType<GroupShareRequestAggregator>()
                .As<IShareRequestAggregator>()
                .SingleInstance();
            // Both aggregators resolve into one array; the group aggregator is registered first,
            // so it comes first.
            builder.RegisterType<UserShareRequestAggregator>()
                .As<IShareRequestAggregator>()
                .SingleInstance();

            //Notification processors
            builder.RegisterType<LockerInfoFetchNotificationProcessor>()
                .As<IShareNotificationProcessor>()
                .SingleInstance();
            builder.RegisterType<RemovedAccessNotificationProcessor>()
                .As<IShareNotificationProcessor>()
                .SingleInstance();
            builder.RegisterType<RemovedGroupAccessNotificationProcessor>()
                .As<IShareNotificationProcessor>()
                .SingleInstance();

            // AsImplementedInterfaces registers each class under every interface it implements,
            // including its notification handler interfaces. One instance then serves both its
            // service interface and its event handling.
            builder.RegisterType<LockerAccessGrantedHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LockerAccessRemovedHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LockerShareCreateService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ShareInvitationsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ShareNotificationsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ShareLockerViaLinkCreateService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LockerPermissionsService>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
