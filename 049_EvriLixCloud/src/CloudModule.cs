/*
 * Registers the cloud feature's services, handlers, helpers and command handlers with an Autofac
 * container. Load runs three registration groups, but only the first one adds anything, and every
 * registration in it is marked SingleInstance. Each such component is therefore created once per
 * container and shared by all its consumers. A component registered with As must be resolved by
 * that interface, one registered with AsSelf only by its concrete class, and one registered with
 * AsImplementedInterfaces by any interface it implements.
 */
using Autofac;
using EvriLix.Cloud.CloudKeys;
using EvriLix.Cloud.CloudKeys.Contracts;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data.Converters;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Factories;
using EvriLix.Cloud.RalveRia.Handlers;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Services;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Cloud.Queue.Commands;
using EvriLix.Cloud.Queue.Commands.Abstract;
using EvriLix.Cloud.Queue.Services;
using EvriLix.Cloud.Service;
using EvriLix.Cloud.Helpers.Abstract;
using EvriLix.Core.Contracts.CloudKeys;
using EvriLix.Cloud.Helpers;

namespace EvriLix.Cloud
{
    public class CloudModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Because every component here is a singleton, any state a component keeps lives as
            // long as the container and is seen by every class that receives it.
            RegisterSingleInstance(builder);
            RegisterGrpcServices(builder);
            RegisterGrpcClients(builder);
        }

        private static void RegisterSingleInstance(ContainerBuilder builder)
        {
            // Autofac resolves dependencies when components are requested, not when they are
            // registered, so calling this first is not what lets the cloud key types be injected
            // into the later registrations.
            RegisterCloudKeysServices(builder);

            builder.RegisterType<RalveRiaDataConverter>().As<IRalveRiaDataConverter>().SingleInstance();
            builder.RegisterType<RalveRiaInstanceFactory>().As<INLCoreInstanceFactory>().SingleInstance();
            RegisterHandlers(builder);
            builder.RegisterType<RalveRiaInitializer>().As<INLCoreInitializer>().SingleInstance();
            // AsImplementedInterfaces exposes the class under every interface it implements, so
            // which contracts it serves is decided by the class declaration, not by this line.
            builder.RegisterType<RalveRiaInitializerMessageHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<RalveRiaLoggerInitializer>().As<INLCoreLoggerInitializer>().SingleInstance();
            RegisterHelpers(builder);
            builder.RegisterType<RalveRiaTemporaryFacadeService>().AsImplementedInterfaces().SingleInstance();
            RegisterCommands(builder);
            builder.RegisterType<CloudQueueService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CloudQueueHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CloudSystrayService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ConnectivityService>().As<IConnectivityService>().SingleInstance();
            builder.RegisterType<LockerDownloadCloudService>().As<ILockerDownloadCloudService>().SingleInstance();
            builder.RegisterType<LockerMigrationCloudService>().As<ILockerMigrationCloudService>().SingleInstance();
            builder.RegisterType<RalveRiaContentsService>().As<INLCoreContentsService>().SingleInstance();
            builder.RegisterType<RalveRiaCreateLockerService>().As<INLCoreCreateLockerService>().SingleInstance();
            // Like the other AsImplementedInterfaces registrations, this one adds a service for
            // each interface the class implements. If another line here registers the same
            // interface, Autofac's default is the last registration made.
            builder.RegisterType<RalveRiaManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<RalveRiaQuotaService>().As<INLCoreQuotaService>().SingleInstance();
            builder.RegisterType<RalveRiaShareFileViaLinkService>().As<INLCoreShareFileViaLinkService>().SingleInstance();
            builder.RegisterType<StatusUpdateCloudService>().As<IStatusUpdateCloudService>().SingleInstance();
            builder.RegisterType<StatusConvertHelper>().As<IStatusConvertHelper>().SingleInstance();
        }

        /// <summary>
        /// GetLockersListHandler, LockerRemoteStatusHandler and the two migration handlers are
        /// registered AsSelf, so consumers must depend on those concrete classes. Asking for an
        /// interface they implement will not resolve them.
        /// </summary>
        private static void RegisterHandlers(ContainerBuilder builder)
        {
            builder.RegisterType<CreateLockerHandler>().As<ICreateLockerHandler>().SingleInstance();
            builder.RegisterType<DeleteLockerHandler>().As<IDeleteLockerHandler>().SingleInstance();
            builder.RegisterType<FilePinStateHandler>().As<IFilePinStateHandler>().SingleInstance();
            builder.RegisterType<GetCloudQuotaHandler>().As<IGetCloudQuotaHandler>().SingleInstance();
            builder.RegisterType<ShareFileViaLinkHandler>().As<IShareFileViaLinkHandler>().SingleInstance();
            // AsSelf: resolvable only as GetLockersListHandler itself.
            builder.RegisterType<GetLockersListHandler>().AsSelf().SingleInstance();
            builder.RegisterType<LockerContentsHandler>().As<ILockerContentsHandler>().SingleInstance();
            builder.RegisterType<LockerRemoteStatusHandler>().AsSelf().SingleInstance();
            builder.RegisterType<ReadOnlyLockerHandler>().As<IReadOnlyLockerHandler>().SingleInstance();
            builder.RegisterType<RenameLockerHandler>().As<IRenameLockerHandler>().SingleInstance();
            builder.RegisterType<ShareLockerViaLinkHandler>().As<IShareLockerViaLinkHandler>().SingleInstance();
            builder.RegisterType<SyncLockerHandler>().As<ISyncLockerHandler>().SingleInstance();
            builder.RegisterType<FixLockerChecksumHandler>().As<IFixLockerChecksumHandler>().SingleInstance();
            builder.RegisterType<V1LockersMigrationHandler>().AsSelf().SingleInstance();
            builder.RegisterType<V2LockersMigrationHandler>().AsSelf().SingleInstance();
        }

        private static void RegisterHelpers(ContainerBuilder builder)
        {
            builder.RegisterType<CloudPathHelper>().As<ICloudPathHelper>().SingleInstance();
            builder.RegisterType<LockerInfoParser>().As<ILockerInfoParser>().SingleInstance();
            builder.RegisterType<RalveRiaErrorHelper>().As<INLCoreErrorHelper>().SingleInstance();
            builder.RegisterType<RalveRiaErrorReporter>().As<INLCoreErrorReporter>().SingleInstance();
        }

        private static void RegisterCommands(ContainerBuilder builder)
        {
            builder.RegisterType<LockerCloudRenameCommandHandler>().As<ILockerCloudRenameCommandHandler>().SingleInstance();
            builder.RegisterType<LockerDeleteCommandHandler>().As<ILockerDeleteCommandHandler>().SingleInstance();
            builder.RegisterType<LockerSyncCommandHandler>().As<ILockerSyncCommandHandler>().SingleInstance();
            builder.RegisterType<OffloadFilesCommandHandler>().As<IOffloadFilesCommandHandler>().SingleInstance();
            builder.RegisterType<OnloadFilesCommandHandler>().As<IOnloadFilesCommandHandler>().SingleInstance();
        }

        /// <summary>
        /// Both cloud key types are singletons, so the healer and the retriever are each shared
        /// wherever they are injected.
        /// </summary>
        private static void RegisterCloudKeysServices(ContainerBuilder builder)
        {
            builder.RegisterType<CloudKeysHealer>().As<ICloudKeysHealer>().SingleInstance();
            builder.RegisterType<CloudKeysRetriever>().As<ICloudKeysRetriever>().SingleInstance();
        }

        /// <summary>
        /// This method and RegisterGrpcClients have empty bodies, so the two calls to them from
        /// Load register nothing.
        /// </summary>
        private static void RegisterGrpcServices(ContainerBuilder builder)
        {
        }

        private static void RegisterGrpcClients(ContainerBuilder builder)
        {
        }
    }
}
