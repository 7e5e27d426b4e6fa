/*
 * Builds and holds the tray process's single Autofac container and serves as a static service
 * locator over it. Initialize fills one ContainerBuilder in a fixed order: hand-written
 * registrations, an attribute-driven scan of two assemblies, the gRPC client chain, modules, gRPC
 * service types and gRPC clients, and then builds the container into the static field. The modules
 * and the client registrations take the router produced by the chain step, so that step has to
 * come before them. After the build, Initialize forces one publisher into existence and launches
 * startup work. The GetInstance family then resolves from the stored container until
 * DisposeContainer tears it down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using MediatR;
using Melranex.Authentication;
using Melranex.Authentication.Services;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Chaining.Transport;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Cloud;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Service;
using EvriLix.Core.AutoMapper;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Core.Functional;
using EvriLix.Core.gRPC;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data.Update.Interfaces;
using EvriLix.FeatureToggle;
using EvriLix.FileIndex;
using EvriLix.Infrastructure.Keys;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.MediatorConfig;
using EvriLix.Infrastructure.Modules;
using EvriLix.Infrastructure.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.History;
using EvriLix.Infrastructure.Settings;
using EvriLix.Logging;
using EvriLix.Logging.Services;
using EvriLix.Migration;
using EvriLix.Organization;
using EvriLix.SystemBase;
using EvriLix.SysTray.Lockers.EventHandlers;
using EvriLix.SysTray.Services;
using EvriLix.SysTray.Services.Background.Contracts;
using EvriLix.SysTray.Services.Background.Tasks;
using EvriLix.SysTray.Services.Cleanup;
using EvriLix.SysTray.Services.Communication;
using EvriLix.SysTray.Services.Feedback;
using EvriLix.SysTray.Services.Feedback.Nps;
using EvriLix.SysTray.Services.FileOperations;
using EvriLix.SysTray.Services.IPC;
using EvriLix.SysTray.Services.LockerCreation;
using EvriLix.SysTray.Services.LockerRemoval;
using EvriLix.SysTray.Services.Settings;
using EvriLix.SysTray.Services.Update;
using EvriLix.SysTray.Services.Update.ForceUpdate;
using EvriLix.SysTray.Utils;

using AlphaFS_Path = Alphaleonis.Win32.Filesystem.Path;
using IContainer = Autofac.IContainer;
// The copy that the tray's organization services (021) take; the app's own copy is in EvriLix.Organization.
using IOrganizationRequestService = EvriLix.Core.Contracts.IOrganizationRequestService;

namespace EvriLix.SysTray.IoC
{
	public static class AutofacInitializer
	{
		/// <summary>
		/// Null until Initialize builds it, and the resolve helpers return null rather than
		/// throwing while it is null; it stays non-null after DisposeContainer.
		/// </summary>
		private static IContainer _container;

		/// <summary>
		/// Components marked AutoActivate and the ISettingsUpdater build callback are created
		/// inside builder.Build, so their constructors run before EarlyResolve and OnStartup.
		/// </summary>
		public static void Initialize()
		{
			ContainerBuilder builder = new ContainerBuilder();

			RegisterUndefinedScope(builder);

			RegisterSingleInstance(builder);

			// The chain is registered into this same builder, and the router it returns is passed
			// to both the modules and the client registrations below, so they share it.
			ChainableRoutingIpcClient ipcClientRouter = ChainableIpcBuilder.BuildGrpcClientChain(builder, GetGrpcClient, false);

			RegisterModules(builder, ipcClientRouter);
			RegisterGrpcServices(builder);
			RegisterGrpcClients(builder, ipcClientRouter);

			_container = builder.Build();

			// Resolving it here makes the singleton publisher exist before any startup task runs.
			EarlyResolve();

			// The returned task is not awaited, so Initialize returns while startup work may still
			// be running, and any exception stays inside that task.
			OnStartup();
		}

		private static async Task OnStartup()
		{
			// Every IRequireInitAfterCreate registration is started in parallel with no
			// cancellation. Module initializers begin only after all of those tasks finish, and if
			// any start fails the await throws, so no module initializer runs. An empty collection
			// gives a task that completes at once.
			await Task.WhenAll(GetInstance< IEnumerable<IRequireInitAfterCreate> >().Select(x => x.Start(CancellationToken.None)));

			await Task.WhenAll(GetInstance<IEnumerable<IModuleInitializer>>().Select(x => x.Initialize()));
		}

		private static void EarlyResolve()
		{
			GetInstance<INotificationsPublisher>();
		}

		/// <summary>
		/// Factory handed to the chain builder; each call creates a new transport for the app's
		/// routing name.
		/// </summary>
		private static GrpcTransportClient GetGrpcClient()
			=> new GrpcTransportClient("evrilix-app/routing-ipc");

		public static T GetInstance<T>() where T : class
		{
			// Returns null before Initialize; after that, Autofac's Resolve throws if T has no
			// registration.
			return _container?.Resolve<T>();
		}

		/// <summary>
		/// Service locator method
		/// </summary>
		/// <param name="t">Type to return</param>
		/// <returns>Object instance</returns>
		public static object GetInstanceOf(Type t)
		{
			return _container?.Resolve(t);
		}

		public static object GetOptionalInstanceOf(Type t)
		{
			// Unlike GetInstanceOf, this gives null for an unregistered type instead of throwing.
			return _container?.ResolveOptional(t);
		}

		public static object GetInstanceWithRuntimeParameters(Type type, object[] parameters)
		{
			var runtimeParameters = new List<Parameter>();
			foreach (object param in parameters)
			{
				// Each argument is matched by its exact runtime type. For example, a FileStream
				// does not fill a parameter declared as Stream, and a null element throws at
				// GetType.
				runtimeParameters.Add(new TypedParameter(param.GetType(), param));
			}

			return _container?.Resolve(type, runtimeParameters);
		}

		public static object GetInstanceWithRuntimeParameters(Type type, Dictionary<Type, object> parameters)
		{
			var runtimeParameters = new List<Parameter>();
			foreach (KeyValuePair<Type, object> param in parameters)
			{
				// The key, not the value's runtime type, is what gets matched: an entry of
				// typeof(Stream) mapped to a FileStream fills a Stream parameter, and a null value
				// is allowed.
				runtimeParameters.Add(new TypedParameter(param.Key, param.Value));
			}
			
			return _container?.Resolve(type, runtimeParameters);
		}

		private static void RegisterUndefinedScope(ContainerBuilder builder)
		{
			// Each registration in this method is a singleton. Those marked AutoActivate are
			// constructed as soon as the container is built, not on first request.
			builder.RegisterType<SysTrayInitializer>()
				.AsSelf()
				.AsImplementedInterfaces()
				.SingleInstance();

			//CommunicationService used by each running instance to notify the others
			//(e.g. new instance notifies other locker instances that they should close)
			builder.RegisterType<CommunicationService>()
				.AsSelf()
				.AsImplementedInterfaces()
				.SingleInstance();

			builder.RegisterType<ApiKeyValueStorage>()
				.AsImplementedInterfaces()
				.AutoActivate()
				.SingleInstance();

			builder.RegisterType<PersistedAuthenticator>()
				.As<EvriLix.Core.Authentication.IPersistedAuthenticator>()
				.SingleInstance();

			// One instance serves all four service types, so whoever resolves ICurrentUser,
			// IListenUserChanged or IListenUserUpdated holds the same object.
			builder.RegisterType<CurrentUser>()
				.AsSelf()
				.As<ICurrentUser>()
				.As<IListenUserChanged>()
				.As<IListenUserUpdated>()
				.AutoActivate()
				.SingleInstance();

			// SettingsUpdater is registered once, by its AppScope mark (RegisterSingleInstance); it starts with the container.
			builder.RegisterBuildCallback(container => container.Resolve<ISettingsUpdater>());

			builder.RegisterType<NotificationCenterClient>()
				.As<INotificationCenterClient>()
				.AutoActivate()
				.SingleInstance();

			builder.RegisterType<EvriLix.Infrastructure.MqttClient.MqttClient>()
				.As<EvriLix.Infrastructure.MqttClient.Contracts.IMqttClient>()
				.SingleInstance();

			builder.RegisterType<EvriLix.FileSystem.Mounter.Mounter>()
				.As<EvriLix.FileSystem.Mounter.Interfaces.IMounter>()
				.SingleInstance();

			builder.RegisterType<EvriLix.FileSystem.Mounter.Arbiter.EvriLixFSArbiter>()
				.As<EvriLix.FileSystem.Mounter.Interfaces.IFileSystemArbiter>()
				.AsSelf()
				.SingleInstance();

			// The path is fixed at registration and bound by name to the constructor parameter
			// called file, so renaming that parameter would stop it being supplied.
			builder.RegisterType<NotificationCenterHistory>()
				.As<INotificationCenterHistory>()
				.WithParameter("file", AlphaFS_Path.Combine(PathConstants.AppDataPath, "notifications.json"))
				.SingleInstance();

			builder.RegisterType<ItemCreateService>()
				.As<IItemCreateService>()
				.SingleInstance();

			// Registered as its concrete type only, so consumers must ask for
			// ItemDecryptionService itself.
			builder.RegisterType<ItemDecryptionService>()
				.SingleInstance();

			builder.RegisterType<ItemUpdateService>()
				.As<IItemUpdateService>()
				.SingleInstance();
			
			// One singleton handles both MediatR notifications: the item delete event and the
			// locker delete instruction.
			builder.RegisterType<LockerDeletedHandler>()
				.As<INotificationHandler<Data.Tray.Events.NotificationCenter.ItemDeleteEventReceived>>()
				.As<INotificationHandler<Data.Tray.Events.Lockers.LockerDeleteInstructionReceived>>()
				.SingleInstance();

			builder.RegisterType<RalveRiaManager>()
				.As<INLCoreManager>()
				.SingleInstance();
			
			builder.RegisterType<FeedbackValueInitializer>()
				.AsImplementedInterfaces()
				.SingleInstance();

			builder.RegisterType<DataCleanupMessageHandler>()
				.AsImplementedInterfaces()
				.AutoActivate()
				.SingleInstance();

			builder.RegisterType<GrpcRequestTrayWrapper>()
				.AsImplementedInterfaces()
				.SingleInstance();
			
			builder.RegisterType<LockersLocationService>()
				.As<ILockersLocationService>()
				.SingleInstance();

			builder.RegisterType<SettingsManagerWrapper>()
				.As<ISettingsManagerWrapper>()
				.SingleInstance();

			// Built in EvriLix.Wpf, which the scan leaves to the hosted app.
			builder.RegisterType<Services.Message.MessageService>()
				.As<Data.Contracts.IErrorMessageService>()
				.SingleInstance();

			builder.RegisterType<EvriLix.FileSystem.Shared.Icons.ThumbnailService>()
				.As<EvriLix.FileSystem.Shared.Interfaces.IThumbnailService>()
				.SingleInstance();

			// Both tasks are exposed as IPeriodicalTask and as their own types, so resolving
			// IEnumerable<IPeriodicalTask> yields both of them.
			RegisterPeriodicalTasks(builder);

			// As the App's AppModule registers it (the logging module's error logger takes it); created
			// here with no explicit dispatcher.
			builder.Register(_ => new EvriLix.Shared.TimeProvidersSource())
				.As<EvriLix.Shared.Contracts.ITimeProvidersSource>()
				.As<EvriLix.Shared.Contracts.Reactive.ITimeProvidersSource>()
				.SingleInstance();

			// The logging module's NLog provider asks the container for the host's configuration, and the
			// tray's mediator service provider (the container's IServiceProvider here) throws where there is
			// none: the tray has no configuration of its own, so it gets an empty one.
			builder.RegisterInstance(new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build())
				.As<Microsoft.Extensions.Configuration.IConfiguration>();
		}
		
		private static void RegisterPeriodicalTasks(ContainerBuilder builder)
		{
			builder.RegisterType<CloudQueueStatusTask>()
				.AsSelf()
				.As<IPeriodicalTask>()
				.SingleInstance();
			
			builder.RegisterType<MainAppActivityCheckTask>()
				.AsSelf()
				.As<IPeriodicalTask>()
				.SingleInstance();
		}

		private static void RegisterModules(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
		{
			// The modules that take the shared router get it through their constructors. Where two
			// registrations serve the same service, Autofac resolves the one registered last.
			builder.RegisterModule<AutoMapperModule>();
			builder.RegisterModule<FeatureConfigModule>();
			builder.RegisterModule(new MigrationModule(ipcClientRouter));
			builder.RegisterModule(new AuthenticationModule(ipcClientRouter));
			builder.RegisterModule(new FileIndexModule(ipcClientRouter));
			builder.RegisterModule(new OrganizationModule(ipcClientRouter));
			builder.RegisterModule(new Share.ShareModule(ipcClientRouter));
			builder.RegisterModule<LoggingModule>();
			builder.RegisterModule<Analytics.AnalyticsModule>();
			builder.RegisterModule<CloudModule>();
			builder.RegisterModule<MediatorModule>();
		}

		private static void RegisterGrpcServices(ContainerBuilder builder)
		{
			// All service types are registered before the server chain, which uses the tray's own
			// routing name, a different name from the one GetGrpcClient connects to.
			builder.RegisterGrpcServiceType<FileOperationsGrpcServer>();
			builder.RegisterGrpcServiceType<LockersLocationGrpcService>();
			builder.RegisterGrpcServiceType<LockerCreateService>();
			builder.RegisterGrpcServiceType<LockerConvertService>();
			builder.RegisterGrpcServiceType<UserSettingsTraySyncService>();
			builder.RegisterGrpcServiceType<EvriLix.FileSystem.Shared.Services.FilesIndex.IndexKeysGrpcService>();
			builder.RegisterGrpcServiceType<AuthenticationTrayGrpcService>();
			builder.RegisterGrpcServiceType<UpdateServiceManager>();
			builder.RegisterGrpcServiceType<TrayLoggingGrpcService>();
			builder.RegisterGrpcServiceType<DevCycleFeatureToggleService>();
			builder.RegisterGrpcServiceType<EvriLix.FileSystem.Mounter.Services.MounterService>();
			builder.RegisterGrpcServiceType<Lockers.TrayLockerManagerGrpcService>();
			builder.RegisterGrpcServiceType<TrayAppStatusGrpcService>();
			builder.RegisterGrpcServiceType<LockersLoadGrpcService>();
			builder.RegisterGrpcServiceType<LockerDeleteService>();
			builder.RegisterGrpcServiceType<Cloud.RalveRia.Services.TrayCloudGrpcService>();
			builder.RegisterGrpcServiceType<ForceUpdateTrayGrpcService>();
			builder.RegisterGrpcServiceType<NpsManagementGrpcService>();
			builder.RegisterGrpcServiceType<DataCleanupService>();
			builder.RegisterGrpcServiceType<TrashBinGrpcService>();
			builder.RegisterGrpcServiceType<Services.DeepLink.DeepLinkTrayGrpcService>();
			builder.RegisterGrpcServiceType<Analytics.Services.AnalyticsTrayGrpcService>();

			builder.RegisterGrpcServerChain("evrilix-systray/routing-ipc");
		}

		private static void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient clientRouter)
		{
			// Each listed contract is registered against clientRouter, the router built in
			// Initialize and also handed to the modules.
			builder.RegisterClientOfType<IProgressReportingGrpcService>(clientRouter);
			builder.RegisterClientOfType<IFileSystemOperationCollisionResolveGrpcService>(clientRouter);
			builder.RegisterClientOfType<IOrganizationRequestService>(clientRouter);
			builder.RegisterClientOfType<IUserSettingsClientSyncService>(clientRouter);
			builder.RegisterClientOfType<INotificationPropagateGrpcService>(clientRouter);
			builder.RegisterClientOfType<EvriLix.Core.Login.ITokenCheckHandler>(clientRouter);
			builder.RegisterClientOfType<IUpdateMessagingGrpcService>(clientRouter);
			builder.RegisterClientOfType<EvriLix.Data.Contracts.DeepLink.IDeepLinkClientGrpcService>(clientRouter);
			builder.RegisterClientOfType<IMainAppStatusGrpcService>(clientRouter);
			builder.RegisterClientOfType<Core.Lockers.ILockerLoadOutcomeGrpcService>(clientRouter);
			builder.RegisterClientOfType<IWindowsSettingsGrpcService>(clientRouter);
			builder.RegisterClientOfType<IMainAppLockerManagerGrpcService>(clientRouter);
			builder.RegisterClientOfType<EvriLix.Data.Contracts.IClientCloudGrpcService>(clientRouter);
			builder.RegisterClientOfType<EvriLix.Core.Contracts.ICloudFileSyncProgressGrpcService>(clientRouter);
			builder.RegisterClientOfType<IForceUpdateClientGrpcService>(clientRouter);
			builder.RegisterClientOfType<Core.Contracts.FileSystem.IFileSystemEventIpcService>(clientRouter);
			builder.RegisterClientOfType<EvriLix.Core.Contracts.IMessageGrpcService>(clientRouter);
			builder.RegisterClientOfType<EvriLix.Core.Contracts.IQuotaGrpcService>(clientRouter);
			builder.RegisterClientOfType<EvriLix.Data.Contracts.IClientLoggingGrpcService>(clientRouter);
			builder.RegisterClientOfType<EvriLix.Data.Contracts.Auth.ISessionControlGrpcService>(clientRouter);
		}

		private static void RegisterSingleInstance(ContainerBuilder builder)
		{
			// The tray's classes are its own and the Library's: EvriLix.Wpf, .UIControls and .UI.Core hold the hosted app's.
			var assemblies = AssemblyLoader.LoadMissingAssemblies()
				.Where(assembly => assembly == typeof(AutofacInitializer).Assembly || assembly == typeof(AssemblyLoader).Assembly);
			// Assemblies are scanned one after another into the same builder. Because this runs
			// after RegisterUndefinedScope, a scanned type that serves an interface registered
			// there becomes Autofac's default for it.
			foreach (var assembly in assemblies)
			{
				RegisterAssemblySingleInstances(builder, assembly);
			}
		}

		private static void RegisterAssemblySingleInstances(ContainerBuilder builder, System.Reflection.Assembly assembly)
		{
			var definedTypes = assembly.GetTypes();

			foreach (var type in definedTypes)
			{
				// Only classes go on; interfaces, structs and enums are skipped.
				if (type.IsClass == false)
				{
					continue;
				}

				// Reads only the attribute declared on the type itself (inherit false), so a
				// subclass of a marked class is picked up only if it carries its own mark.
				var attribute = Attribute.GetCustomAttribute(type, typeof(EvriLix.SystemBase.Utils.AppScope), false) as EvriLix.SystemBase.Utils.AppScope;

				// A type is kept if its mark has Scope.SingleInstance or lists SysTray or Shared.
				// With no mark every test is true, so the type is skipped. For example,
				// LockerVersionMigrationFeature has SingleInstance and SysTray, so it passes; a
				// mark with another scope but the SysTray flag also passes and is still registered
				// as a singleton.
				if (attribute?.Scope != EvriLix.SystemBase.Utils.Scope.SingleInstance &&
					attribute?.UsingInApp.HasFlag(EvriLix.SystemBase.Utils.AppUsing.SysTray) != true &&
					attribute?.UsingInApp.HasFlag(EvriLix.SystemBase.Utils.AppUsing.Shared) != true)
				{
					continue;
				}

				if (attribute.RegisterAsInterface)
				{
					// Registered under every interface the class implements but not under its own
					// type, so it can be resolved only through those interfaces;
					// LockerVersionMigrationFeature, for instance, is resolved as
					// ILockerVersionMigrationFeature.
					builder.RegisterType(type)
					   .SingleInstance()
					   .As(type.GetInterfaces());
				}
				else
				{
					// Registered as its own type only.
					builder.RegisterType(type)
						.SingleInstance();
				}
			}
		}

		internal static void DisposeContainer()
		{
			// Disposing the container also disposes the disposable singletons it created. This
			// method has no null check, unlike the resolve helpers, so Initialize must have run
			// first.
			_container.Dispose();
		}
	}
}
