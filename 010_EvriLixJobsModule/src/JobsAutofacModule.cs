/*
 * Registers the jobs module's services with Autofac in three variants, V3, V4 and Migration, each
 * of which first runs the shared base registration of an auto-activated JobCountWatcher. V3 wires
 * the full set of job pools, operation handlers, tree modifiers and uploaders as singletons. V4
 * instead wires per-scope upload, download, update and delete processors around a generic finalize
 * service. Migration keeps only what downloads, failures and persistence need, plus its own job
 * creator and manager.
 */
using Autofac;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.V4;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Services;
using EvriLix.JobsModule.Services.V4;
using EvriLix.JobsModule.Services.JobPools;
using EvriLix.JobsModule.Services.V4.JobPools;
using EvriLix.JobsModule.Services.V4.JobPools.Download;

namespace EvriLix.JobsModule;

public class JobsAutofacModule : Module
{
    /// <summary>
    /// Runs for every variant, since each one calls base.Load before adding its own registrations.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        // AutoActivate builds the watcher when the container is built, even if nothing ever
        // resolves it.
        builder.RegisterType<JobCountWatcher>().SingleInstance().AutoActivate();
    }

    /// <summary>
    /// Every V3 registration is a single instance, so each service type resolves to one object for
    /// the container's life.
    /// </summary>
    public class V3 : JobsAutofacModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Keeps the shared JobCountWatcher registration; without this call V3 would lack it.
            base.Load(builder);

            // Core
            builder.RegisterType<JobFactory>().As<IJobFactory>().SingleInstance();
            builder.RegisterType<FileUploader>().As<IFileUploader>().SingleInstance();
            // AsImplementedInterfaces exposes the one shared JobManager under every interface it
            // implements.
            builder.RegisterType<JobManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<JobRetryManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FileEncryptor>().As<IFileEncryptor>().SingleInstance();
            builder.RegisterType<FileDownloader>().As<IFileDownloader>().SingleInstance();
            // Registered by its concrete type and auto-activated, so one JobCreator exists from
            // container build on without any consumer asking for it.
            builder.RegisterType<JobCreator>().AsSelf().SingleInstance().AutoActivate();

            builder.RegisterType<ReconcileInitiator>().As<IReconcileInitiator>().SingleInstance();
            builder.RegisterType<JobsPersistorToFileTree>().As<IJobsPersistorToFileTree>().SingleInstance();

            builder.RegisterType<LockerRenameService>().As<ILockerRenameService>().SingleInstance();
            builder.RegisterType<LockerDeleteService>().As<ILockerDeleteService>().SingleInstance();
            builder.RegisterType<CloudStorageFileDeleteService>().As<ICloudStorageFileDeleteService>().SingleInstance();
            builder.RegisterType<UploadBatchPreparer>().As<IUploadBatchPreparer>().SingleInstance();

            builder.RegisterType<RequestAmendmentService>().As<IRequestAmendmentService>().SingleInstance();
            // The three amendment handlers share one service type: resolving
            // IEnumerable<IAmendmentHandler> gives all three, while resolving a single
            // IAmendmentHandler gives the last one registered, UpdateAmendmentHandler.
            builder.RegisterType<DeleteAmendmentHandler>().As<IAmendmentHandler>().SingleInstance();
            builder.RegisterType<RenameAmendmentHandler>().As<IAmendmentHandler>().SingleInstance();
            builder.RegisterType<UpdateAmendmentHandler>().As<IAmendmentHandler>().SingleInstance();

            builder.RegisterType<NativeDownloadsCanceller>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<JobClearer>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<JobsAnalyticsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FileOperationRequestHandlerFactory>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<JobChecksumComparer>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<JobPlaceholderUpdater>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ConflictingRenameJobService>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<FileTreeIntegrityService>().As<IFileTreeIntegrityService>().SingleInstance();
            builder.RegisterType<FileReader>().As<IFileReader>().SingleInstance();
            builder.RegisterType<FileDeleter>().As<IFileDeleter>().SingleInstance();
            builder.RegisterType<UploadTreeModifier>().As<IUploadTreeModifier>().SingleInstance();
            builder.RegisterType<RenameTreeModifier>().As<IRenameTreeModifier>().SingleInstance();
            builder.RegisterType<DeleteTreeModifier>().As<IDeleteTreeModifier>().SingleInstance();
            builder.RegisterType<FileTreeModifier>().As<IFileTreeModifier>().SingleInstance();

            builder.RegisterType<ThumbnailEncryptor>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ThumbnailUploadService>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<ConnectionScoreManager>().As<IConnectionScoreManager>().SingleInstance();

            // A single JobsReadWriter instance serves as the writer and as both reader contracts,
            // so writes and reads go through the same object.
            builder.RegisterType<JobsReadWriter>().As<IJobsWriter>().As<IJobsReader>().As<EvriLix.Shared.Contracts.JobsModule.IJobsReader>().SingleInstance();

            RegisterPools(builder);
        }

        private static void RegisterPools(ContainerBuilder builder)
        {
            // Pools are resolved only through their interfaces; none is registered AsSelf.
            builder.RegisterType<UploadJobPool>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DeleteJobPool>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<RenameJobPool>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<RenameLockerJobPool>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DownloadJobPool>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DeleteLockerJobPool>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FailureJobPool>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CreateLockerJobPool>().AsImplementedInterfaces().SingleInstance();

            // The handlers from here to LockerOperationHandler are resolved by concrete class, and
            // of them only ForbiddenMoveOperationHandler is also reachable through its interfaces.
            builder.RegisterType<NullOperationHandler>().AsSelf().SingleInstance();
            builder.RegisterType<DeleteFileOperationHandler>().AsSelf().SingleInstance();
            builder.RegisterType<ForbiddenMoveOperationHandler>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<RenameFileOperationHandler>().AsSelf().SingleInstance();
            builder.RegisterType<UploadFileOperationHandler>().AsSelf().SingleInstance();
            builder.RegisterType<LockerOperationHandler>().AsSelf().SingleInstance();
            builder.RegisterType<DownloadRequestHandler>().As<IDownloadRequestHandler>().SingleInstance();
        }
    }

    public class V4 : JobsAutofacModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // As in V3, the base registration comes first.
            base.Load(builder);

            // Maps the same two reader contracts that V3 maps to JobsReadWriter, but writes go
            // through IJobsWriterV4 instead of IJobsWriter.
            builder.RegisterType<JobsReadWriterV4>().As<IJobsWriterV4>().As<IJobsReader>().As<EvriLix.Shared.Contracts.JobsModule.IJobsReader>().SingleInstance();
            // Auto-activated like JobCountWatcher, so the watcher exists as soon as the container
            // is built.
            builder.RegisterType<FailedJobsWatcher>().AutoActivate().SingleInstance();
            builder.RegisterType<JobClearerV4>().As<IJobClearer>().SingleInstance();
            // InstancePerLifetimeScope gives one instance per lifetime scope; two scopes get two
            // updaters, while resolving from the root gives one shared root instance.
            builder.RegisterType<JobPlaceholderUpdaterV4>().As<IJobPlaceholderUpdaterV4>().InstancePerLifetimeScope();
            // At most MAX_SIZE sync-root file handles are rented at once.
            builder.RegisterType<HandleHolderFactory>().As<IHandleHolderFactory>().SingleInstance();
            builder.RegisterType<FileHandleRentPool>().As<IFileHandleRentPool>().SingleInstance();

            // Open generic registration: any closed IFinalizeJobService<T> resolves to
            // JobFinalizeService<T> with the same T, one per lifetime scope.
            builder.RegisterGeneric(typeof(JobFinalizeService<>))
                .As(typeof(IFinalizeJobService<>))
                .InstancePerLifetimeScope();

            // Upload, update and delete each get a prepare service, a run service and a processor,
            // while download gets a single service; all of them live per lifetime scope.
            RegisterUploadJobProcessor(builder);
            RegisterDownloadJobProcessor(builder);
            RegisterUpdateJobProcessor(builder);
            RegisterDeleteJobProcessor(builder);
        }

        private static void RegisterUploadJobProcessor(ContainerBuilder builder)
        {
            builder.RegisterType<FileUploadPrepareService>()
                .As<IFileUploadPrepareService>()
                .InstancePerLifetimeScope();

            builder.RegisterType<FileUploadService>()
                .As<IFileUploadService>()
                .InstancePerLifetimeScope();

            builder.RegisterType<UploadJobProcessor>()
                .As<IUploadJobProcessor>()
                .InstancePerLifetimeScope();
        }

        private static void RegisterDownloadJobProcessor(ContainerBuilder builder)
        {
            // DownloadService is reachable only as IDownloadJobProcessor, not by its own class.
            builder.RegisterType<DownloadService>()
                .As<IDownloadJobProcessor>()
                .InstancePerLifetimeScope();
        }

        private void RegisterUpdateJobProcessor(ContainerBuilder builder)
        {
            builder.RegisterType<FileUpdatePrepareService>()
                .As<IFileUpdatePrepareService>()
                .InstancePerLifetimeScope();

            builder.RegisterType<FileUpdateService>()
                .As<IFileUpdateService>()
                .InstancePerLifetimeScope();

            builder.RegisterType<UpdateJobProcessor>()
                .As<IUpdateJobProcessor>()
                .InstancePerLifetimeScope();
        }

        private void RegisterDeleteJobProcessor(ContainerBuilder builder)
        {
            builder.RegisterType<FileDeletePrepareService>()
                .As<IFileDeletePrepareService>()
                .InstancePerLifetimeScope();

            builder.RegisterType<FileDeleteService>()
                .As<IFileDeleteService>()
                .InstancePerLifetimeScope();

            builder.RegisterType<DeleteJobProcessor>()
                .As<IDeleteJobProcessor>()
                .InstancePerLifetimeScope();
        }
    }

    public class Migration : JobsAutofacModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Migration re-registers a subset of V3's singletons: the job factory, download pool
            // and downloader, failure pool, download request handler, reader-writer and analytics.
            builder.RegisterType<JobFactory>().As<IJobFactory>().SingleInstance();
            builder.RegisterType<DownloadJobPool>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FileDownloader>().As<IFileDownloader>().SingleInstance();
            builder.RegisterType<FailureJobPool>().AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<DownloadRequestHandler>().As<IDownloadRequestHandler>().SingleInstance();
            builder.RegisterType<JobsReadWriter>().As<IJobsWriter>().As<IJobsReader>().As<EvriLix.Shared.Contracts.JobsModule.IJobsReader>().SingleInstance();
            builder.RegisterType<JobsAnalyticsService>().AsImplementedInterfaces().SingleInstance();

            // Migration registers MigrationJobCreator, not JobCreator; it is auto-activated, so it
            // is built with the container.
            builder.RegisterType<MigrationJobCreator>().AsSelf().SingleInstance().AutoActivate();
            // One MigrationJobManager instance serves both IJobAdder and IJobManager, listed
            // explicitly rather than through AsImplementedInterfaces as JobManager is in V3.
            builder.RegisterType<MigrationJobManager>().As<IJobAdder>().As<IJobManager>().SingleInstance();
        }
    }
}
