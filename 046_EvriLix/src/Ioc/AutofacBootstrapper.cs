/*
 * Builds the Autofac container for a Caliburn.Micro WPF application that talks to a separate tray
 * process over routing gRPC IPC, and serves Caliburn's resolve requests from it. Configure fills
 * one ContainerBuilder in a fixed order: modules, hand-listed types, attribute-marked singletons
 * scanned from assemblies, menu items, modules that share the gRPC client router, the gRPC
 * services this app hosts, and the tray clients. It then builds the container, initializes the
 * instance loader and every module initializer, and hands a batch of early resolves to TaskRunner.
 * Every resolve helper reads the same Container property, so none of them can work before
 * Configure has built it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Chaining.Transport;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Api;
using EvriLix.Api.Contracts;
using EvriLix.AnalyticsUI.ModuleInfra;
using EvriLix.Services.UpdaterService;
using EvriLix.AppUpdateUI.ModuleInfra;
using EvriLix.Application.Schedulers;
using EvriLix.Application.Utils;
using EvriLix.Application.WindowSettings;
using EvriLix.AuthenticationUI.ModuleInfra;
using EvriLix.Cloud.RalveRia.Data.Converters;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Cloud.ViewModels;
using EvriLix.CloudUI.ModuleInfra;
using EvriLix.Core.AutoMapper;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Contracts.FilesIndex;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.FilesIndex;
using EvriLix.Core.Functional;
using EvriLix.Core.gRPC;
using EvriLix.Core.Lockers;
using EvriLix.Core.Reactive;
using EvriLix.Core.UserSession;
using EvriLix.CorruptedLockers;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Contracts;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Contracts.Cleanup;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Error.ViewModels;
using EvriLix.FeedbackUI.ModuleInfra;
using EvriLix.FileCollisions.ViewModels;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.FileSyncErrorDialog.ViewModels;
using EvriLix.FilesInUseDialog.ViewModels;
using EvriLix.Lockers;
using EvriLix.Logging;
using EvriLix.Menubar.ViewModels;
using EvriLix.MessageBox.Interface;
using EvriLix.MessageBox.ViewModels;
using EvriLix.Models.MenuItems;
using EvriLix.MigrationUI.ModuleInfra;
using EvriLix.OnboardingUI.ModuleInfra;
using EvriLix.OnboardingUI.Services;
using EvriLix.OrganizationUI.Interfaces;
using EvriLix.OrganizationUI.ModuleInfra;
using EvriLix.OrganizationUI.Services;
using EvriLix.Organization.ViewModels;
using EvriLix.ProgressBar.ViewModels;
using EvriLix.Onboarding.Login.Commands;
using EvriLix.Onboarding.Login.Services;
using EvriLix.Onboarding.MasterPassword.ViewModels;
using EvriLix.Onboarding.Recovery.Services;
using EvriLix.Services.Communication;
using EvriLix.Services.Container;
using EvriLix.Services.ClipboardMonitoringService;
using EvriLix.Services.FileClipboard;
using EvriLix.Services.FileSystemOperationCollision;
using EvriLix.Services.Index.Services;
using EvriLix.Services.IPC;
using EvriLix.Services.LockerContents;
using EvriLix.Services.LockerContents.Factory;
using EvriLix.Services.LockerDialog.EventHandlers;
using EvriLix.Services.LockerDialog.ViewModels;
using EvriLix.Services.LockerSyncStatus.Services;
using EvriLix.Services.OnboardingService;
using EvriLix.Services.Notifications;
using EvriLix.Services.Progress;
using EvriLix.Services.Authentication;
using EvriLix.Settings;
using EvriLix.ShareUI.ModuleInfra;
using EvriLix.Sidebar.LeftSideBar.Interfaces;
using EvriLix.Sidebar.LeftSideBar.ViewModels;
using EvriLix.Sidebar.SelectedItemInfo.ViewModels;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Helpers;
using EvriLix.UIControls.Interfaces;
using EvriLix.UIControls.ViewModels.LeftSideBar;
using IContainer = Autofac.IContainer;

namespace EvriLix.Ioc
{
    /// <summary>
    /// Caliburn bootstrapper whose resolve overrides and public helpers all go through one Autofac
    /// container.
    /// </summary>
    public class AutofacBootstrapper : BootstrapperBase
    {
        /// <summary>
        /// Set once in Configure and null until then, so a resolve call made before Configure fails
        /// with a NullReferenceException instead of an Autofac error.
        /// </summary>
        protected IContainer Container { get; private set; }

        /// <summary>
        /// Passing true to BootstrapperBase ties startup to the WPF Application, and Initialize
        /// runs Caliburn's startup, which calls Configure, so the container exists once the
        /// constructor returns.
        /// </summary>
        public AutofacBootstrapper() : base(true)
        {
            Initialize();
        }

        /// <summary>
        /// Order matters here. In Autofac the last registration of a service wins a single resolve,
        /// so the tray clients registered last replace earlier registrations of the same interface.
        /// The client router has to exist before RegisterNewModules and RegisterGrpcClients take
        /// it, and the container has to be built before anything is resolved from it.
        /// </summary>
        protected override void Configure()
        {
            var builder = new ContainerBuilder();
            RegisterIoCModules(builder);

            RegisterUndefinedScope(builder);

            RegisterSingleInstance(builder);

            RegisterInstancePerDependency(builder);

            RegisterMenuItems(builder);

            // The router built here is shared by the modules below and by RegisterGrpcClients, so
            // all outgoing calls to the tray go through one chain built on GetGrpcClient.
            var ipcClientRouter = builder.BuildGrpcClientChain(GetGrpcClient, true);
            RegisterNewModules(builder, ipcClientRouter);

            RegisterGrpcServices(builder);

            RegisterGrpcClients(builder, ipcClientRouter);

            // After Build no more registrations can be added; everything below only resolves.
            Container = builder.Build();

            // The instance loader is set up before the module initializers run, and both resolve
            // from the finished container.
            RegisterInstanceLoader();
            InitializeNewModules();

            // Configure does not call EarlyResolve itself; it hands it to TaskRunner.Run and
            // returns.
            TaskRunner.Run(EarlyResolve);
        }

        /// <summary>
        /// Caliburn uses the assemblies returned here to find the views that match view models.
        /// </summary>
        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            return AssemblyLoader.LoadMissingAssemblies();
        }

        /// <summary>
        /// Modules built with the router get their tray clients through the same chain as
        /// RegisterGrpcClients. LoggingModule, OnboardingModule and TrashBinModule are registered
        /// by type and receive no router.
        /// </summary>
        private void RegisterNewModules(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            builder.RegisterModule(new AuthenticationUiModule(ipcClientRouter));
            builder.RegisterModule<LoggingModule>();
            builder.RegisterModule(new FeedbackModule(ipcClientRouter));

            builder.RegisterModule(new AppUpdateModule(ipcClientRouter));
            builder.RegisterModule(new MigrationModule(ipcClientRouter));
            builder.RegisterModule(new OrganizationModule(ipcClientRouter));
            builder.RegisterModule(new ShareModule(ipcClientRouter));
            builder.RegisterModule(new CloudModule(ipcClientRouter));
            builder.RegisterModule(new AnalyticsModule(ipcClientRouter));
            builder.RegisterModule<OnboardingModule>();
            builder.RegisterModule<TrashBinUI.ModuleInfra.TrashBinModule>();
        }

        /// <summary>
        /// Resolving IEnumerable gives every registered initializer in registration order, or an
        /// empty sequence if there are none, so this loop is a no-op when no module supplies one.
        /// </summary>
        private void InitializeNewModules()
        {
            IEnumerable<IClientAppModuleInitializer> moduleInitializers = Container.Resolve<IEnumerable<IClientAppModuleInitializer>>();
            foreach (IClientAppModuleInitializer moduleInitializer in moduleInitializers)
            {
                moduleInitializer.Initialize();
            }
        }

        /// <summary>
        /// The 'as' cast means Initialize runs only when IInstanceLoader resolves to an
        /// InstanceLoader; any other implementation is left uninitialized without an error. The
        /// loader is handed this bootstrapper, which exposes the public resolve helpers below.
        /// </summary>
        private void RegisterInstanceLoader()
        {
            (GetInstance(typeof(IInstanceLoader), string.Empty) as InstanceLoader)?.Initialize(this);
        }

        /// <summary>
        /// Each call creates the service and discards the result. For singletons and auto-activated
        /// types this builds the shared instance ahead of first use; a type without a shared
        /// lifetime would only be created and dropped. An unregistered type makes Resolve throw and
        /// stops the remaining calls.
        /// </summary>
        private void EarlyResolve()
        {
            GetInstance(typeof(IClipboardMonitoringService));
            GetInstance(typeof(MenuBarViewModel));
            GetInstance(typeof(ErrorViewModel));
            GetInstance(typeof(SelectedItemInfoViewModel));
            GetInstance(typeof(ICurrentContainer));
            GetInstance(typeof(IContainerMountStateManager));
            GetInstance(typeof(LockerCreationEventHandler));
            GetInstance(typeof(IWindowManager));
            GetInstance(typeof(LockerSyncStatusService));
            GetInstance(typeof(IAfterUpdateService));

            // The generic helper resolves in the same way as the GetInstance calls above.
            this.GetInstanceOf<OnboardingMessageService>();
        }

        internal static GrpcTransportClient GetGrpcClient()
        {
            // The main app calls the tray on this endpoint and listens on its own
            // "evrilix-app/routing-ipc" endpoint in RegisterGrpcServices. Both processes must use
            // the same names for the two directions to connect.
            return new GrpcTransportClient("evrilix-systray/routing-ipc");
        }

        /// <summary>
        /// Shorthand that passes an empty key, which the override ignores anyway.
        /// </summary>
        protected object GetInstance(Type service)
        {
            return GetInstance(service, string.Empty);
        }

        /// <summary>
        /// The key is ignored, so every keyed lookup Caliburn makes is answered by type alone, and
        /// an unregistered type throws instead of returning null.
        /// </summary>
        protected override object GetInstance(Type service, string key)
        {
            return Container.Resolve(service);
        }

        /// <summary>
        /// Resolves by type and throws when the type is not registered; use GetOptionalInstanceOf
        /// when absence is acceptable.
        /// </summary>
        public object GetInstanceOf(Type t)
        {
            return Container.Resolve(t);
        }

        /// <summary>
        /// ResolveOptional returns null instead of throwing when the type is not registered.
        /// </summary>
        public object GetOptionalInstanceOf(Type t)
        {
            return Container.ResolveOptional(t);
        }

        /// <summary>
        /// Generic form of GetInstanceOf, with the same throwing behaviour.
        /// </summary>
        public T GetInstanceOf<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>
        /// Each argument becomes a TypedParameter keyed by its runtime type. An argument whose
        /// runtime type is a subclass or implementation therefore does not fill a constructor
        /// parameter declared as its base type or interface. A null element makes item.GetType()
        /// throw before anything is resolved.
        /// </summary>
        public object GetInstanceWithRuntimeParameters(Type type, object[] parameters)
        {
            List<Parameter> parametersList = new List<Parameter>();

            foreach (object item in parameters)
            {
                parametersList.Add(new TypedParameter(item.GetType(), item));
            }

            return Container.Resolve(type, parametersList);
        }

        /// <summary>
        /// Here the dictionary key supplies the parameter type, so a value can fill a constructor
        /// parameter declared as an interface; for example, a key of typeof(IMessageBox) with a
        /// MessageBoxViewModel value fills an IMessageBox parameter.
        /// </summary>
        public object GetInstanceWithRuntimeParameters(Type type, Dictionary<Type, object> parameters)
        {
            List<Parameter> parametersList = new List<Parameter>();

            foreach (var item in parameters)
            {
                parametersList.Add(new TypedParameter(item.Key, item.Value));
            }

            return Container.Resolve(type, parametersList);
        }

        /// <summary>
        /// Mixes shared and non-shared lifetimes. MessageBoxViewModel and
        /// LocalLockerSideBarItemViewModel are given no lifetime, so Autofac's default gives a new
        /// instance on every resolve. AutoActivate types are created as soon as the container is
        /// built.
        /// </summary>
        private void RegisterUndefinedScope(ContainerBuilder builder)
        {
            builder.RegisterType<WindowManager>()
                .As<IWindowManager>()
                .SingleInstance();
            // One event aggregator for the whole container, so publishers and subscribers resolved
            // anywhere share it.
            builder.RegisterType<EventAggregator>()
                .As<IEventAggregator>()
                .SingleInstance();

            // Created at Build because of AutoActivate, even if nothing ever depends on it.
            builder.RegisterType<UserChangeNotifier>()
                .AutoActivate()
                .SingleInstance();
            // The sink that UserChangeNotifier and UserChangeEventsResolvingMiddleware share; the time
            // providers that the error logger takes, as 027's AppModule registers them; the feature config
            // that FirebaseConfigManager reads, through 012's module as the tray takes it (its feature toggle
            // service is replaced by the tray's client below).
            builder.RegisterType<UserChangedEventsSink>()
                .SingleInstance();
            builder.RegisterType<EvriLix.Shared.TimeProvidersSource>()
                .As<EvriLix.Shared.Contracts.ITimeProvidersSource>()
                .As<EvriLix.Shared.Contracts.Reactive.ITimeProvidersSource>()
                .SingleInstance();
            builder.RegisterModule<EvriLix.FeatureToggle.FeatureConfigModule>();
            // One CurrentUser object backs all four registrations, so a change seen through
            // IListenUserChanged is the same state ICurrentUser returns.
            builder.RegisterType<CurrentUser>()
                .As<ICurrentUser>()
                .As<IListenUserChanged>()
                .As<IListenUserUpdated>()
                .AsSelf()
                .AutoActivate()
                .SingleInstance();

            builder.RegisterType<MessageBoxViewModel>()
                .As<IMessageBox>();

            // Six types are registered as IFileExplorerContainer. Resolving
            // IEnumerable<IFileExplorerContainer> yields all six in this order, while a single
            // resolve returns the last one, TrashBinExplorerViewModel.
            builder.RegisterType<FileExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();

            builder.RegisterType<EmptyLockerExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();
            builder.RegisterType<EmptyFolderExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();
            builder.RegisterType<EmptySearchExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();
            builder.RegisterType<NoLockersViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();

            builder.RegisterType<TrashBinExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();

            // No lifetime is set, so every resolve, through the interface or the concrete type,
            // builds a new item.
            builder.RegisterType<LocalLockerSideBarItemViewModel>()
                .As<ILocalLockerSideBarItemViewModel>()
                .AsSelf();

            builder.RegisterType<OrganizationInviteViewModel>().As<IOrganizationInviteViewModel>()
                .SingleInstance();
            builder.RegisterType<OrganizationInviteDeclineDialogViewModel>().As<IOrganizationInviteDeclineDialogViewModel>()
                .SingleInstance();

            builder.RegisterType<NotificationsContainerViewModel>().SingleInstance();

            builder.RegisterType<VisualTreeElements>().As<IVisualTreeElements>().SingleInstance();

            builder.RegisterType<LockerChecksumFixManager>().As<ILockerChecksumFixManager>().SingleInstance();

            // Registered under every interface it implements and created at Build.
            builder.RegisterType<EnterMpToResetRecoveryKeyViewModel>()
                .AsImplementedInterfaces()
                .AutoActivate()
                .SingleInstance();

            builder.RegisterType<TrashBinItemFactory>()
                .As<ITrashBinItemFactory>()
                .SingleInstance();

            builder.RegisterType<UserDetailsService>()
                .As<IUserDetailsService>()
                .SingleInstance();

            // The instance is created here while the builder is filled, and every consumer of
            // ISchedulerProvider gets that same object.
            builder.RegisterInstance(new WpfSchedulerProvider()).As<ISchedulerProvider>().SingleInstance();

            // Created at Build and exposed through all of its interfaces.
            builder.RegisterType<FileClipboardWatcher>()
                .AsImplementedInterfaces()
                .AutoActivate()
                .SingleInstance();

            builder.RegisterType<AuthScreenActivator>()
                .As<IAuthScreenActivator>()
                .SingleInstance();

            // Cloud converter and error helper are shared singletons.
            RegisterCloudServices(builder);
        }

        private static void RegisterInstancePerDependency(ContainerBuilder builder)
        {
            // Each resolve creates a fresh view model, so dialogs and collision prompts opened
            // twice do not share state.
            builder.RegisterType<FileCollisionGeneralChoiceViewModel>().InstancePerDependency();
            builder.RegisterType<FileCollisionViewModel>().InstancePerDependency();
            builder.RegisterType<FolderCollisionViewModel>().InstancePerDependency();
            builder.RegisterType<CreateLockerViewModel>().InstancePerDependency();
            builder.RegisterType<ConvertLockerTypeViewModel>().InstancePerDependency();
            builder.RegisterType<DeleteLockerViewModel>().InstancePerDependency();
            builder.RegisterType<FilesInUseDialogViewModel>().InstancePerDependency();
            builder.RegisterType<ConvertToLockerDialogViewModel>().InstancePerDependency();
            builder.RegisterType<DownloadFilesViewModel>().InstancePerDependency();
            builder.RegisterType<LockerUnavailableViewModel>().InstancePerDependency();
            builder.RegisterType<SyncFailedViewModel>().InstancePerDependency();
            builder.RegisterType<LockerNameSyncErrorViewModel>().InstancePerDependency();
            builder.RegisterType<CopyOrMoveAlertViewModel>().InstancePerDependency();
            builder.RegisterType<OnboardingUI.ViewModels.WelcomeViewModel>().InstancePerDependency();
            builder.RegisterType<FileSyncErrorDialogViewModel>().InstancePerDependency();
            builder.RegisterType<ProgressBarViewModel>().InstancePerDependency();
        }

        private void RegisterCloudServices(ContainerBuilder builder)
        {
            // The error helper is exposed only through INLCoreErrorHelper.
            builder.RegisterType<RalveRiaDataConverter>().As<IRalveRiaDataConverter>().SingleInstance();
            builder.RegisterType<RalveRiaErrorHelper>().As<INLCoreErrorHelper>().SingleInstance();
        }

        /// <summary>
        /// Runs first, so later registrations of the same services take precedence over anything
        /// these modules register.
        /// </summary>
        private void RegisterIoCModules(ContainerBuilder builder)
        {
            builder.RegisterModule<AutoMapperModule>();

            builder.RegisterModule<MiddlewareSubscriptionModule<HandleResolvingMiddleware>>();
            builder.RegisterModule<MiddlewareSubscriptionModule<UserChangeEventsResolvingMiddleware>>();
        }

        /// <summary>
        /// Scans each assembly that LoadMissingAssemblies returns for this type argument and
        /// registers its marked classes.
        /// </summary>
        private void RegisterSingleInstance(ContainerBuilder builder)
        {
            // Singletons
            foreach (Assembly assembly in AssemblyLoader.LoadMissingAssemblies(typeof(DevExpress.Xpf.Grid.GridControl)))
            {
                RegisterAssemblySingleInstances(builder, assembly);
            }
        }

        /// <summary>
        /// Only classes carrying AppScope directly are considered, because inherit is false. Every
        /// type registered here becomes a singleton, whatever its Scope value.
        /// </summary>
        private static void RegisterAssemblySingleInstances(ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsClass)
                {
                    AppScope appScope = type.GetCustomAttribute(typeof(AppScope), false) as AppScope;
                    if (appScope == null)
                    {
                        continue;
                    }

                    // The tray's classes compile into the EvriLix.Library and EvriLix.Wpf read here: its own
                    // classes (its EvriLix.SysTray namespace) stay in the tray, and a gRPC service is registered
                    // by the program that serves it (this app's in RegisterGrpcServices; the tray's are reached
                    // through the clients in RegisterGrpcClients).
                    if (type.Namespace?.StartsWith("EvriLix.SysTray") == true || typeof(IGrpcServiceBuilder).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    // A type is skipped only when its scope is not Singleton and it is used in
                    // neither app. Scope Singleton with no AppUsing flags is registered; a
                    // non-Singleton scope flagged for Tray is registered, still as a singleton; a
                    // non-Singleton scope flagged for neither Main nor Tray is skipped.
                    if (appScope.Scope != Scope.Singleton
                        && !appScope.UsingInApp.HasFlag(AppUsing.Main)
                        && !appScope.UsingInApp.HasFlag(AppUsing.Tray))
                    {
                        continue;
                    }

                    // GetInterfaces returns every interface the class implements, inherited ones
                    // included, so the singleton answers all of them as well as its own type.
                    if (appScope.RegisterAsInterface)
                    {
                        builder.RegisterType(type).AsSelf().SingleInstance().As(type.GetInterfaces());
                    }
                    else
                    {
                        builder.RegisterType(type).SingleInstance();
                    }
                }
            }
        }

        /// <summary>
        /// Menu items are grouped by interface, and resolving an IEnumerable gives new instances in
        /// registration order. ICloudLockerMenuItemViewModel yields Rename, Delete, Fix and
        /// RenameSeparator. ILocalLockerMenuItemViewModel yields Rename, Delete, ShowInFileExplorer
        /// and RemoveFromSideBar. ILocalLockerNotFoundMenuItemViewModel yields ShowInFileExplorer
        /// and RemoveFromSideBar; the outdated and left sidebar sets have one item each.
        /// </summary>
        private static void RegisterMenuItems(ContainerBuilder builder)
        {
            builder.RegisterType<RenameLockerMenuItemViewModel>()
                .InstancePerDependency()
                .As<ICloudLockerMenuItemViewModel>()
                .As<ILocalLockerMenuItemViewModel>();

            builder.RegisterType<DeleteLockerMenuItemViewModel>()
                .InstancePerDependency()
                .As<ICloudLockerMenuItemViewModel>()
                .As<ILocalLockerMenuItemViewModel>()
                .As<IOutdatedLockerMenuItemViewModel>();

            builder.RegisterType<FixLockerMenuItemViewModel>()
                .InstancePerDependency()
                .As<ICloudLockerMenuItemViewModel>();

            builder.RegisterType<RenameSeparatorMenuItemViewModel>()
                .InstancePerDependency()
                .As<ICloudLockerMenuItemViewModel>();

            builder.RegisterType<ShowInFileExplorerMenuItemViewModel>()
                .InstancePerDependency()
                .As<ILocalLockerMenuItemViewModel>()
                .As<ILocalLockerNotFoundMenuItemViewModel>();

            builder.RegisterType<RemoveFromSideBarMenuItemViewModel>()
                .InstancePerDependency()
                .As<ILocalLockerMenuItemViewModel>()
                .As<ILocalLockerNotFoundMenuItemViewModel>();

            builder.RegisterType<CreateLockerMenuItemViewModel>()
                .InstancePerDependency()
                .As<ILeftSideBarMenuItemViewModel>();
        }

        /// <summary>
        /// These are the gRPC services this app hosts for the tray. Types carrying AppScope that
        /// implement IGrpcServiceBuilder were skipped by the scan, so they are registered only
        /// here.
        /// </summary>
        private static void RegisterGrpcServices(ContainerBuilder builder)
        {
            builder
                .RegisterGrpcServiceType<ProgressReportingGrpcServer>();

            builder
                .RegisterGrpcServiceType<FileSystemOperationCollisionResolveGrpcServer>();

            builder
                .RegisterGrpcServiceType<OrganizationRequestService>();

            builder
                .RegisterGrpcServiceType<UserSettingsClientSyncService>();

            builder
                .RegisterGrpcServiceType<NotificationsPropagateGrpcService>();

            builder
                .RegisterGrpcServiceType<TokenCheckHandlerGrpcService>();

            builder
                .RegisterGrpcServiceType<MainAppStatusGrpcService>();

            builder
                .RegisterGrpcServiceType<LockerLoadOutcomeGrpcService>();

            builder
                .RegisterGrpcServiceType<WindowSettingsService>();

            builder
                .RegisterGrpcServiceType<MainAppLockerManagerGrpcService>();

            builder
                .RegisterGrpcServiceType<MessageGrpcService>();

            builder
                .RegisterGrpcServiceType<QuotaGrpcService>();

            builder
                .RegisterGrpcServiceType<AuthScreenActivatorGrpcService>();

            builder
                .RegisterGrpcServiceType<RecoveryKeyGeneratorGrpcService>();

            builder
                .RegisterGrpcServiceType<ClientLoggingGrpcService>();

            builder
                .RegisterGrpcServiceType<FileIndexEventGrpcService>();

            builder
                .RegisterGrpcServiceType<AuthenticationClientGrpcService>();

            builder
                .RegisterGrpcServiceType<LockerSyncStatusService>();

            builder
                .RegisterGrpcServiceType<Services.FileSystemEventIpcService>();

            builder
                .RegisterGrpcServiceType<FileSyncStatusService>();
            // A plain singleton, exposed both as itself and as IFilesIndex, and not one of the
            // hosted services.
            builder.RegisterType<Services.Index.FilesIndex>().AsSelf().As<Services.Index.IFilesIndex>().SingleInstance();

            // The tray must dial this exact endpoint name to reach the services above.
            builder.RegisterGrpcServerChain("evrilix-app/routing-ipc");
        }

        /// <summary>
        /// Each interface is registered as a client that calls the tray through clientRouter.
        /// Because these come after every other registration, a client replaces any earlier
        /// registration of the same interface.
        /// </summary>
        private static void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient clientRouter)
        {
            builder
                .RegisterClientOfType<IFileOperationsGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ILockersLocationGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ILockerCreateService>(clientRouter);

            builder
                .RegisterClientOfType<ILockerConvertService>(clientRouter);

            builder
                .RegisterClientOfType<IUserSettingsTraySyncService>(clientRouter);

            builder
                .RegisterClientOfType<IIndexKeysGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<IAuthenticationTrayGrpcService>(clientRouter);

            builder
               .RegisterClientOfType<IBiometricAuthenticationGrpcService>(clientRouter);

            // This client is what a single resolve of IFeatureToggleService returns, since it is
            // registered after FeatureConfigModule.
            builder
               .RegisterClientOfType<IFeatureToggleService>(clientRouter);

            builder
               .RegisterClientOfType<IMounterService>(clientRouter);

            builder
               .RegisterClientOfType<IShareCreateTrayGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<IShareStatusTrayGrpcService>(clientRouter);

            builder
               .RegisterClientOfType<IShareProcessTrayGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ILockerPermissionsGrpcService>(clientRouter);

            builder
               .RegisterClientOfType<IUpdateTrayService>(clientRouter);

            builder
                .RegisterClientOfType<IKeychainTrayGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ITrayLockerManagerGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ITrayAppStatusGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ITrashBinGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ILockersLoadGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ILockerDeleteService>(clientRouter);

            builder
                .RegisterClientOfType<IOrganizationGroupsTrayGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<IOrganizationUsersGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ITrayCloudGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<IOrganizationSettingsGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<IForceUpdateTrayGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<IOrganizationInfoGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<IAuthChainGrpcService>(clientRouter);

            builder
                .RegisterClientOfType<ITrayLoggingGrpcService>(clientRouter);

            builder
               .RegisterClientOfType<IDataCleanupGrpcService>(clientRouter);

            // Last client registration; anything added after this method would take precedence
            // over these clients.
            builder
                .RegisterClientOfType<ILockerContentsGrpcService>(clientRouter);
        }
    }
}
