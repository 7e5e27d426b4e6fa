using Autofac;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.WindowsRegistry;
using EvriLix.Shared.Services;

namespace EvriLix.Shared;

/// <summary>
/// Registrations of the EvriLix.Shared services that every runtime mode uses; each nested variant adds
/// the server-time service of its mode.
/// </summary>
public class SharedModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        RegisterMediator(builder);

        builder.RegisterType<EnvironmentWrapper>()
            .As<IEnvironmentWrapper>()
            .SingleInstance();

        builder.RegisterType<ProcessStartService>()
            .As<IProcessStartService>()
            .SingleInstance();

        builder.RegisterType<RuntimeInformation>()
            .As<IRuntimeInformation>()
            .SingleInstance();

        builder.RegisterType<SystemRestartService>()
            .As<ISystemRestartService>()
            .SingleInstance();

        // One lock for the whole process: the migration unlocks it, the cloud filter reads it.
        builder.RegisterType<MigrationSyncRootLock>()
            .As<IMigrationSyncRootLock>()
            .SingleInstance();

        builder.RegisterType<NullDebugDelayService>()
            .As<IDebugDelayService>()
            .As<Contracts.SyncEngine.IDebugDelayService>()
            .SingleInstance();

        builder.RegisterType<NoOpDebugService>()
            .As<IDebugService>()
            .SingleInstance();

        builder.RegisterType<AutoStartupManager>()
            .As<IAutoStartupManager>()
            .SingleInstance();

        builder.RegisterType<WindowsRegistryWrapper>()
            .As<IWindowsRegistryWrapper>()
            .SingleInstance();

        builder.RegisterType<WindowsRegistryManager>()
            .As<Contracts.IWindowsRegistryManager>()
            .SingleInstance();

        builder.RegisterType<LegacyContainersService>()
            .As<ILegacyContainersService>()
            .SingleInstance();

        builder.RegisterType<TimeProviderRetryDelay>()
            .As<IRetryDelay>()
            .SingleInstance();

        builder.RegisterType<PathHashConverter>()
            .As<IPathHashConverter>()
            .SingleInstance();

        // CoreModule's ExplorerErrorBadgeService writes the shell's error badge through it.
        builder.RegisterType<SyncErrorBadgeWriter>()
            .As<ISyncErrorBadgeWriter>()
            .SingleInstance();

        // File operations go through FileOperationLogger, which records them in the activity log (the
        // root contract's; the sync engine's string copy takes the wrapper itself).
        builder.RegisterType<FileOperationWrapper>()
            .As<IFileOperationWrapper>()
            .As<Contracts.Wrappers.IO.IFileOperationWrapper>()
            .SingleInstance();
        builder.RegisterDecorator<FileOperationLogger, IFileOperationWrapper>();

        // One wrapper for both copies of the JSON contract; the app settings store takes the root one.
        builder.RegisterType<Services.Wrappers.Json.JsonSerializerWrapper>()
            .As<Contracts.Wrappers.Json.IJsonSerializerWrapper>()
            .As<IJsonSerializerWrapper>()
            .SingleInstance();

        // Both copies of the state contract, and the login and logout messages it follows.
        builder.RegisterType<ApplicationStateManager>()
            .AsImplementedInterfaces()
            .SingleInstance();

        RegisterHttpClients(builder);

        // The push channel: it connects once the current user is set and hands item updates to the
        // file tree's reconciliation.
        builder.RegisterType<Services.ApiServices.NotificationCenterApiService>()
            .As<Contracts.ApiServices.INotificationCenterApiService>()
            .As<Contracts.Mqtt.INotificationCenterApiService>()
            .SingleInstance();
        builder.Register(_ => new MQTTnet.MqttClientFactory().CreateMqttClient()).As<MQTTnet.IMqttClient>();
        builder.RegisterType<PersistentMqttClient>().As<Contracts.Mqtt.IPersistentMqttClient>();
        builder.RegisterType<ItemUpdateMqttMessageHandler>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<BackendNotificationCenter>().AsImplementedInterfaces().SingleInstance();

        builder.RegisterType<FileLockInspector>()
            .As<IFileLockInspector>()
            .SingleInstance();

        // The app settings: the file store, the manager that loads and saves them, and the repository the app reads.
        builder.RegisterType<AppSettingsStore>().As<Contracts.AppSettings.IAppSettingsStore>().SingleInstance();
        builder.RegisterType<AppSettingsManager>()
            .As<Contracts.AppSettings.IAppSettingsManager>()
            .As<IAppSettingsLoader>()
            .SingleInstance();
        builder.RegisterType<AppSettingsRepository>().As<IAppSettingsRepository>().SingleInstance();
        builder.RegisterType<Services.ApiServices.SettingsApiService>().As<Contracts.ApiServices.ISettingsApiService>().SingleInstance();
        builder.RegisterType<KeyValueStorageService>().As<IKeyValueStorageService>().SingleInstance();

        builder.RegisterType<PdfGenerator>().As<IPdfGenerator>().SingleInstance();
        builder.RegisterType<AppPathResolver>().As<IAppPathResolver>().SingleInstance();
        builder.RegisterType<DriveRetriever>().As<IDriveRetriever>().SingleInstance();
        builder.RegisterType<MigrationRetryService>().As<IMigrationRetryService>().SingleInstance();
        builder.RegisterType<ExportedTreeComparer>()
            .As<Services.ExportedTreeCompare.IExportedTreeComparer>()
            .SingleInstance();
        builder.RegisterType<Services.Firestore.FeedbackFirestoreManager>()
            .As<Contracts.Feedback.IFeedbackFirestoreManager>()
            .SingleInstance();
        builder.RegisterType<Services.Firestore.FeedbackCommentFirestoreManager>()
            .As<Contracts.Feedback.IFeedbackCommentFirestoreManager>()
            .SingleInstance();
        builder.RegisterType<Services.Firestore.FirestoreApiService>().As<Contracts.Firestore.IFirestoreApiService>().SingleInstance();
        builder.RegisterType<Services.ApiServices.LegacyApiService>().As<Contracts.ApiServices.ILegacyApiService>().SingleInstance();
        builder.RegisterType<Services.ApiServices.MiscellaneousApiService>().As<Contracts.ApiServices.IMiscellaneousApiService>().SingleInstance();

        // The services that the authentication, vault, updater, file tree and sync parts take from this part.
        builder.RegisterType<ServerTimeService>().As<IServerTimeService>().SingleInstance();
        builder.RegisterType<JsonValidator>().As<IJsonValidator>().SingleInstance();
        builder.RegisterType<WindowsCredentialsManager>().As<IWindowsCredentialsManager>().SingleInstance();
        builder.RegisterType<MigrationModeResolver>().As<IMigrationModeResolver>().SingleInstance();
        builder.RegisterType<RunOnceManager>().As<IRunOnceManager>().SingleInstance();
        builder.RegisterType<ViewOnlyAcl>().As<IViewOnlyAcl>().SingleInstance();
        // One lock for the whole process, as its name says: the tree updaters take it in turn.
        builder.RegisterType<TreeUpdateSynchronizer>().AsSelf().SingleInstance();
    }

    /// <summary>
    /// The typed HttpClients are built by HttpClientFactory over one shared SocketsHttpHandler; each client
    /// resolves its own new chain of request handlers.
    /// </summary>
    private static void RegisterHttpClients(ContainerBuilder builder)
    {
        builder.Register(_ => SocketsHttpHandlerProvider.CreateDefaultSocketsHttpHandler()).SingleInstance();
        builder.RegisterType<Services.ApiClient.HttpClientFactory>()
            .As<Contracts.ApiClient.IHttpClientFactory>()
            .SingleInstance();

        builder.RegisterType<Services.ApiClient.Handlers.RequestRetryHandler>();
        builder.RegisterType<Services.ApiClient.Handlers.UnauthorizedHandler>();
        builder.RegisterType<Services.ApiClient.Handlers.TokenHandler>();
        builder.RegisterType<Services.ApiClient.Handlers.CertificateExpirationHandler>();
        builder.RegisterType<Services.ApiClient.Handlers.LoggingHandler>();

        builder.Register(ctx => ctx.Resolve<Contracts.ApiClient.IHttpClientFactory>().CreateDefaultBackEndHttpClient(ctx)).SingleInstance();
        builder.Register(ctx => ctx.Resolve<Contracts.ApiClient.IHttpClientFactory>().CreateSilentBackendHttpClient(ctx)).SingleInstance();
        builder.Register(ctx => ctx.Resolve<Contracts.ApiClient.IHttpClientFactory>().CreateTokenHttpClient(ctx)).SingleInstance();
        builder.Register(ctx => ctx.Resolve<Contracts.ApiClient.IHttpClientFactory>().CreateCloudStorageHttpClient(ctx)).SingleInstance();
        builder.Register(ctx => ctx.Resolve<Contracts.ApiClient.IHttpClientFactory>().CreateDefaultHttpClient(ctx)).SingleInstance();
        builder.Register(ctx => ctx.Resolve<Contracts.ApiClient.IHttpClientFactory>().CreateAnalyticsHttpClient()).SingleInstance();
    }

    /// <summary>
    /// IMediator is the shutdown-aware decorator over CustomMediator; both share the scope's
    /// MediatorServiceProvider, so a publish during scope ending is dropped instead of resolving from
    /// a disposed scope.
    /// </summary>
    private static void RegisterMediator(ContainerBuilder builder)
    {
        builder.RegisterType<MediatorServiceProvider>()
            .AsSelf()
            .As<IServiceProvider>()
            .InstancePerLifetimeScope();

        builder.RegisterType<ParallelNoWaitPublisher>().AsSelf().SingleInstance();
        builder.RegisterType<ParallelWhenAllPublisher>().AsSelf().SingleInstance();
        builder.RegisterType<AsyncNoWaitPublisher>().AsSelf().SingleInstance();
        builder.RegisterType<AsyncWhenAllPublisher>().AsSelf().SingleInstance();

        builder.RegisterType<CustomMediator>()
            .AsSelf()
            .InstancePerLifetimeScope();

        builder.Register(ctx => new ShutdownAwareMediator(ctx.Resolve<CustomMediator>(), ctx.Resolve<MediatorServiceProvider>()))
            .As<IMediator>()
            .InstancePerLifetimeScope();
    }

    public class V3 : SharedModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // The startup chain asks every mode for the V4 server time; V3 has none to report.
            builder.RegisterType<NoOpServerTimeService>().As<IServerTimeServiceV4>().SingleInstance();
            builder.RegisterType<NoOpSyncProviderStateService>().As<ISyncProviderStateService>().As<Contracts.V4.ISyncProviderStateService>().SingleInstance();
            // V3's init chain starts the periodic check for a switch to another mode.
            builder.RegisterType<MigrationModeBackgroundChecker>().As<IMigrationModeBackgroundChecker>().SingleInstance();
        }
    }

    public class V4 : SharedModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<ServerTimeServiceV4>().As<IServerTimeServiceV4>().SingleInstance();
            builder.RegisterType<SyncProviderStateService>().As<ISyncProviderStateService>().As<Contracts.V4.ISyncProviderStateService>().SingleInstance();
        }
    }

    public class Migration : SharedModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // Same as V3.
            builder.RegisterType<NoOpServerTimeService>().As<IServerTimeServiceV4>().SingleInstance();
            builder.RegisterType<NoOpSyncProviderStateService>().As<ISyncProviderStateService>().As<Contracts.V4.ISyncProviderStateService>().SingleInstance();
            builder.RegisterType<MigratedNodeLookupService>().As<IMigratedNodeLookupService>().SingleInstance();
            builder.RegisterType<PlaceholderConverter>().AsSelf().SingleInstance();
            builder.RegisterType<ReservedNameDeconflicter>().AsSelf().SingleInstance();
            builder.RegisterType<RootItemMover>().AsSelf().SingleInstance();
            builder.RegisterType<MigrationService>().As<IMigrationService>().SingleInstance();
        }
    }
}
