/*
 * Registers the file tree services in an Autofac container through a base module and three nested
 * variants, V3, V4 and Migration, that extend it. Each variant calls base.Load first, so the
 * thumbnail migration updater is always registered, and then adds its own services. V3 wires the
 * full reconciliation stack and its handlers, V4 registers a no-op reconciler, and Migration adds
 * only the tree builder and manager.
 */
using EvriLix.FileTreeModule;
using Autofac;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;

namespace EvriLix.FileTreeModule;

public class FileTreeAutofacModule : Module
{
    /// <summary>
    /// Subclasses reach this through base.Load, so every variant gets the same registration: one
    /// updater instance for the container's lifetime.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        // Register common services
        builder
            .RegisterType<ThumbnailMigrationTreeUpdater>()
            .As<IThumbnailMigrationTreeUpdater>()
            .SingleInstance();
    }

    public class V3 : FileTreeAutofacModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // AsImplementedInterfaces makes each engine resolvable under every interface it
            // implements, and SingleInstance means all those interfaces resolve to one shared
            // object.
            builder.RegisterType<FileTreeBuilder>().As<IFileTreeBuilder>().SingleInstance();
            builder.RegisterType<FileTreeManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FileTreeReconciler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LockerReconciler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ForbiddenMoveActionsReconciler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ReconciliationService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FileTreeRepairService>().As<IFileTreeRepairService>().SingleInstance();

            builder.RegisterType<ReconcilerHandlerFactory>().As<IReconcilerHandlerFactory>().SingleInstance();
            builder.RegisterType<ReconcilerPlaceholderCreator>().As<IReconcilerPlaceholderCreator>().SingleInstance();
            // No lifetime is given here, so Autofac's default applies and each resolution creates
            // a new instance.
            builder.RegisterType<ReconciledFileInfo>();
            builder.RegisterType<ReconciledLockerInfo>();
            builder.RegisterType<MountInfoRetriever>().As<IMountInfoRetriever>().SingleInstance();
            // The exporter is exposed under two IFileTreeExporter interfaces from different
            // namespaces; as a single instance, both resolve to the same object.
            builder.RegisterType<FileTreeExporter>().As<IFileTreeExporter>().As<EvriLix.Shared.Contracts.FileTreeManager.IFileTreeExporter>().SingleInstance();
            builder.RegisterType<FileTreeVersionManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LockerInformationLogger>().As<ILockerInformationLogger>().SingleInstance();
            builder.RegisterType<CloudStorageCleaner>().As<ICloudStorageCleaner>().SingleInstance();
            // AutoActivate makes Autofac build the invoker as soon as the container is built,
            // without any caller resolving it, so its constructor runs at startup.
            builder
                .RegisterType<ReconciliationInvoker>()
                .AsImplementedInterfaces()
                .SingleInstance()
                .AutoActivate();

            RegisterReconcilerHandlers(builder);
        }

        /// <summary>
        /// The two handler factories are singletons, while every handler class is registered as a
        /// concrete type with the default lifetime, so each resolution yields a fresh handler.
        /// </summary>
        private static void RegisterReconcilerHandlers(ContainerBuilder builder)
        {
            builder.RegisterType<LockerReconcilerHandlerFactory>().As<ILockerReconcilerHandlerFactory>().SingleInstance();
            builder.RegisterType<ForbiddenMoveActionService>().As<IForbiddenMoveActionService>().SingleInstance();

            // File Reconciler Handlers
            builder.RegisterType<NoneHandler>();
            builder.RegisterType<ChangedLocallyHandler>();
            builder.RegisterType<ChangedRemotelyHandler>();
            builder.RegisterType<RemoveHandler>();
            builder.RegisterType<ChangedAndRenamedHandler>();
            builder.RegisterType<NewHandler>();
            builder.RegisterType<ConflictHandler>();
            builder.RegisterType<IgnoreHandler>();
            builder.RegisterType<NameCollisionWithUntrackedHandler>();
            builder.RegisterType<NameCollisionWithAbandonedHandler>();
            builder.RegisterType<AbandonedModifiedHandler>();
            builder.RegisterType<ErrorHandler>();

            // Locker Reconciler Handlers
            builder.RegisterType<NtalleToHandler>();
            builder.RegisterType<AbandonedLockerHandler>();
            builder.RegisterType<NewLockerHandler>();
            builder.RegisterType<LocalLockerRenameHandler>();
            builder.RegisterType<RemoteLockerRenameHandler>();
            builder.RegisterType<LockerDeletedRemotelyHandler>();
            builder.RegisterType<IgnoredLockerHandler>();
            builder.RegisterType<LockerErrorHandler>();
        }
    }

    public class V4 : FileTreeAutofacModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Both reconciliation interfaces map to one shared NoOpReconciler, so consumers of
            // either get the same object.
            builder
                .RegisterType<NoOpReconciler>()
                .As<IReconciliationServiceV4>()
                .As<IReconciliationService>()
                .SingleInstance();
            builder.RegisterType<FileTreeExporterV4>().As<IFileTreeExporter>().As<EvriLix.Shared.Contracts.FileTreeManager.IFileTreeExporter>().SingleInstance();
            builder.RegisterType<MountInfoRetriever>().As<IMountInfoRetriever>().SingleInstance();
            // InstancePerDependency gives every resolution of ReconcilerStats its own new
            // instance.
            builder.RegisterType<ReconcilerStats>().InstancePerDependency();
        }
    }

    /// <summary>
    /// Adds the tree builder and manager on top of the base updater, with the same singleton scopes
    /// V3 gives them.
    /// </summary>
    public class Migration : FileTreeAutofacModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<FileTreeBuilder>().As<IFileTreeBuilder>().SingleInstance();
            builder.RegisterType<FileTreeManager>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
