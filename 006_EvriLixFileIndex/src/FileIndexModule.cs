/*
 * Registers the file index components with an Autofac container: shared services and factories as
 * single instances, per-locker managers and event aggregators as new, externally owned instances
 * on every resolve, plus one IPC service and one IPC client. RegisterTypes runs the private
 * helpers in a fixed order: instances, then factories, then internal services. It then registers
 * FileSystemEventAggregatorFactory once more, and in Autofac the later registration of a service
 * becomes its default.
 */
using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Core.Contracts;
using EvriLix.Core.Modules;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Factories;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.FileIndex.Factories;
using EvriLix.FileIndex.Internal;
using EvriLix.FileIndex.Internal.Cache;
using EvriLix.FileIndex.Internal.Data;
using EvriLix.FileIndex.Internal.FileSystem;
using EvriLix.FileIndex.Internal.Helpers;
using EvriLix.FileIndex.Services;
using EvriLix.FileIndex.Services.Abstract;

namespace EvriLix.FileIndex
{
    public class FileIndexModule : EvriLixModuleWithIpc
    {
        /// <summary>
        /// The IPC router is passed straight to the base module; this class keeps no reference of
        /// its own.
        /// </summary>
        public FileIndexModule(ChainableRoutingIpcClient ipcClientRouter)
            : base(ipcClientRouter)
        {
        }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            RegisterInstances(builder);
            RegisterFactories(builder);

            RegisterInternalServices(builder);

            builder.RegisterType<FileSystemEventAggregatorFactory>().As<IFileSystemEventAggregatorFactory>().SingleInstance();
        }

        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            // LockerContentsGrpcService is the only service type this module registers for
            // incoming IPC calls.
            builder.RegisterGrpcServiceType<LockerContentsGrpcService>();
        }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            // IFileIndexEventGrpcService is registered as a client bound to the router given to
            // this method; this module registers no local implementation of it.
            builder.RegisterClientOfType<IFileIndexEventGrpcService>(ipcClientRouter);
        }

        /// <summary>
        /// Every type here is a single instance, shared by all components that depend on it for the
        /// life of the container.
        /// </summary>
        private static void RegisterInternalServices(ContainerBuilder builder)
        {
            builder.RegisterType<LockerFileCacheLoader>().As<ILockerFileCacheLoader>().SingleInstance();

            builder.RegisterType<LockerFileCacheStorage>().As<ILockerFileCacheStorage>().SingleInstance();

            builder.RegisterType<LocalLockerContentScanner>().As<ILocalLockerContentScanner>().SingleInstance();

            builder.RegisterType<LockerContentReconciler>().As<ILockerContentReconciler>().SingleInstance();

            builder.RegisterType<CloudFileStatusHandler>().As<ICloudFileStatusHandler>().SingleInstance();

            builder.RegisterType<FileIndexFilter>().As<IFileIndexFilter>().SingleInstance();

            builder.RegisterType<PathEventBroadcaster>().As<IPathEventBroadcaster>().SingleInstance();

            builder.RegisterType<PathSubscriptionManager>().As<IPathSubscriptionManager>().SingleInstance();

            builder.RegisterType<TrashBinCacheManager>().As<ITrashBinCacheManager>().SingleInstance();

            builder.RegisterType<LockerIconUpdateReconciler>().As<ILockerIconUpdateReconciler>().SingleInstance();

            builder.RegisterType<FileIndexThumbnailManager>().As<IFileIndexThumbnailManager>().SingleInstance();
            builder.RegisterType<FileThumbnailRetrievalService>().As<IFileThumbnailRetrievalService>().SingleInstance();

            builder.RegisterType<IndexIOHelper>().As<IIndexIOHelper>().SingleInstance();

            // AsImplementedInterfaces exposes one instance under every interface the class
            // implements, so each of those interfaces resolves to the same object.
            builder.RegisterType<LockerFileSystemUpdateManager>().AsImplementedInterfaces().SingleInstance();

            // For FileIndexManager this covers IFileIndexManager and each of its notification
            // handler interfaces, so queries and event handling share one map of locker index
            // managers.
            builder.RegisterType<FileIndexManager>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<TrashBinIndexManager>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// InstancePerDependency gives each resolve a new object, and ExternallyOwned stops the
        /// container from disposing it, so whoever resolves one of these types is responsible for
        /// disposing it.
        /// </summary>
        private static void RegisterInstances(ContainerBuilder builder)
        {
            builder.RegisterType<FileSystemEventAggregator>().As<IFileSystemEventAggregator>().InstancePerDependency().ExternallyOwned();

            builder.RegisterType<LockerFileCacheManager>().As<ILockerFileCacheManager>().InstancePerDependency().ExternallyOwned();

            builder.RegisterType<CloudLockerIndexManager>()
                .As<ICloudLockerIndexManager>()
                .InstancePerDependency()
                .ExternallyOwned();

            builder.RegisterType<LocalLockerIndexManager>()
                .As<ILocalLockerIndexManager>()
                .InstancePerDependency()
                .ExternallyOwned();
        }

        private static void RegisterFactories(ContainerBuilder builder)
        {
            builder.RegisterType<FileSystemEventAggregatorFactory>()
                .As<IFileSystemEventAggregatorFactory>()
                .SingleInstance();

            builder.RegisterType<LockerFileCacheManagerFactory>()
                .As<ILockerFileCacheManagerFactory>()
                .SingleInstance();

            builder.RegisterType<LockerIndexManagerFactory>()
                .As<ILockerIndexManagerFactory>()
                .SingleInstance();
        }
    }
}
