/*
 * Configures an Autofac container for analytics. Load always registers four core services, then
 * checks the module's runtime type: only an instance of exactly AnalyticsModule goes on to
 * register the managers, Moose initializers, context setters and topic event services. The nested
 * subclasses add no code, so their distinct type alone selects the short path. Every RegisterType
 * call here ends in SingleInstance, so each consumer within a container shares one instance.
 * Autofac resolves dependencies when they are first requested, not when they are registered, so
 * the order of registrations below creates no ordering requirement between these types.
 */
using Autofac;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Analytics.Interfaces;
using EvriLix.Analytics.Interfaces.AnalyticsUtility;
using EvriLix.Analytics.LibMoose;
using EvriLix.Analytics.Services.AnalyticsUtility;
using EvriLix.Analytics.Services.MooseContext.Application.CurrentState;
using EvriLix.Analytics.Services.MooseContext.Application.UserPreferences;
using EvriLix.Analytics.Services.MooseContext.User;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.Auth;
using EvriLix.Analytics.Services.MooseAnalytics.ServiceQuality.Auth;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.CloudSync;
using EvriLix.Analytics.Services.MooseAnalytics.ServiceQuality.CloudSync;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.ContentManagement;
using EvriLix.Analytics.Services.MooseAnalytics.ServiceQuality.ContentManagement;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.LockerManagement;
using EvriLix.Analytics.Services.MooseAnalytics.ServiceQuality.LockerManagement;
using EvriLix.Analytics.Services.FileSystem.Cloud;
using EvriLix.Analytics.Services.FileSystem.Local;
using EvriLix.Analytics.Services.Topics.Diriv;
using EvriLix.Analytics.Services.Topics.FileSystem.Cloud;
using EvriLix.Analytics.Services.Topics.FileSystem.Local;
using EvriLix.Analytics.Services.Topics.LockerMigration;
using EvriLix.Analytics.Services.Topics.AccountManagement;
using EvriLix.Analytics.Services.Topics.AccountSettings;
using EvriLix.Analytics.Services.Topics.Auth;
using EvriLix.Analytics.Services.Topics.UserOnboarding;
using EvriLix.Analytics.Services.Wrappers;
using EvriLix.Analytics.Services.Topics.AppLifecycle;
using EvriLix.Analytics.Services.Topics.BusinessInvite;
using EvriLix.Analytics.Services.Topics.Feedback;
using EvriLix.Analytics.Services.Topics.ForceUpdate;
using EvriLix.Analytics.Services.Topics.KeyChainIdentityMigration;
using EvriLix.Analytics.Services.Topics.LockerShare;
using EvriLix.Analytics.Services.Topics.Restoration;
using EvriLix.Analytics.Services.Topics.Subscription;
using EvriLix.Analytics.Services.Topics.Sync;
using EvriLix.Analytics.Services.Topics.UserJourney;
using EvriLix.Api;
using EvriLix.Api.Interface;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Shared.Contracts;

namespace EvriLix.Analytics
{
    /// <summary>
    /// Subclasses inherit Load unchanged. Because the check in Load compares against the exact base
    /// type, any type deriving from this module takes the short path, including one declared
    /// outside this class.
    /// </summary>
    public class AnalyticsModule : Module
    {
        /// <summary>
        /// Autofac calls this when the module is registered with a ContainerBuilder. Both the
        /// unconditional and the conditional registrations are added to that same builder.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // These four registrations sit above the type check so that every variant gets them.
            // Moving one below the early return would leave the subclasses unable to resolve that
            // service.
            builder.RegisterType<AnalyticsService>().As<IAnalyticsService>().SingleInstance();
            builder.RegisterType<AnalyticsApiService>().As<IAnalyticsApiService>().SingleInstance();
            builder.RegisterType<AnalyticsClientIdGenerator>().As<IAnalyticsClientIdGenerator>().SingleInstance();
            builder.RegisterType<AnalyticsUserPropertiesProvider>().As<IAnalyticsUserPropertiesProvider>().SingleInstance();

            // The App's variants (V3, V4, Migration) register only the four services above. The rest is the tray's, which
            // registers this module itself: its classes take the tray's user settings, API client and session.
            if (GetType() != typeof(AnalyticsModule))
            {
                // GetType returns the runtime type. For V3, V4, Migration or any other subclass,
                // the inequality is true and nothing after this point is registered. A plain
                // AnalyticsModule instance falls through and registers everything.
                return;
            }

            // The opt-in events that AnalyticsTriggers and IterableAnalyticsTriggers fire (the tray enables both); the
            // manager also clears its app id on sign-out.
            builder.RegisterType<AnalyticsManager>().AsImplementedInterfaces().SingleInstance();
            // Registered As a single interface, these three are reachable only through that
            // interface and not through their concrete class or any other interface they
            // implement.
            builder.RegisterType<AnalyticsDataGenerator>().As<IAnalyticsDataGenerator>().SingleInstance();
            builder.RegisterType<AnalyticsClient>().As<IAnalyticsClient>().SingleInstance();
            builder.RegisterType<IterableAnalyticsManager>().As<IIterableAnalyticsManager>().SingleInstance();

            // The Moose library, which the tray loads at its start and unloads at its exit.
            builder.RegisterType<MooseAnalyticsManager>().As<IMooseAnalyticsManager>().SingleInstance();
            builder.RegisterType<MooseWorkerInitializer>().As<IMooseWorkerInitializer>().SingleInstance();
            builder.RegisterType<MooseAppInitializer>().As<IMooseAppInitializer>().SingleInstance();
            // The context that the sign-in, key chain, cloud services and user settings set for the events; each clears its own on sign-out.
            builder.RegisterType<MooseAppCurrentStateContextSetter>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MooseUserContextSetter>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MooseAppUserPreferencesContextSetter>().AsImplementedInterfaces().SingleInstance();

            // The topic services that the processes' code takes (the hosted app through its IPC clients, 047's
            // AnalyticsModule); those that the app calls are served: as IGrpcService builders, or registered as
            // served types.
            builder.RegisterType<MooseAuthEventsService>().As<IMooseAuthEventsService>().SingleInstance();
            // AsImplementedInterfaces exposes a type under every interface it implements but not
            // under its concrete class. A constructor that asks for the class itself will
            // therefore fail to resolve. The Moose-prefixed services instead use As<T>, which
            // limits each one to a single interface.
            builder.RegisterType<AccountManagementEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AuthEventsService>().AsImplementedInterfaces().SingleInstance();
            // These go through the helper imported from the Ipc namespace rather than
            // RegisterType. Their lifetime and the services they are exposed as are decided by
            // that helper, not by this file.
            builder.RegisterGrpcServiceType<UserOnboardingEventsService>();
            builder.RegisterGrpcServiceType<UserOnboardingLockerEventsService>();
            builder.RegisterGrpcServiceType<RecoveryKeyEventsWrapper>();
            builder.RegisterType<AccountSettingsEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AppLifecycleEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<BusinessInviteEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FeedbackEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterGrpcServiceType<ForceUpdateEventsService>();
            builder.RegisterGrpcServiceType<KeyChainIdentityMigrationEventsService>();
            builder.RegisterGrpcServiceType<ShareFileViaLinkEventsService>();
            builder.RegisterGrpcServiceType<ShareLockerViaLinkEventsService>();
            builder.RegisterType<RestorationEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<SubscriptionEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterGrpcServiceType<UserJourneyEventsService>();
            // When two registrations expose the same interface, Autofac hands out the last one
            // registered by default. A later module registering one of these interfaces would
            // therefore replace the type bound here.
            builder.RegisterType<MooseCloudSyncEventsService>().As<IMooseCloudSyncEventsService>().SingleInstance();
            builder.RegisterType<SyncEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<MooseLockerManagementEventsService>().As<IMooseLockerManagementEventsService>().SingleInstance();
            builder.RegisterType<MooseContentManagementEventsService>().As<IMooseContentManagementEventsService>().SingleInstance();
            builder.RegisterType<LocalLockerEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterGrpcServiceType<CloudLockerEventsService>();
            builder.RegisterGrpcServiceType<LockerEventsWrapper>();
            builder.RegisterType<FileEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CloudFileEventsService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FileEventsWrapper>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterGrpcServiceType<LockerShareEventsService>();
            builder.RegisterGrpcServiceType<LockerMigrationEventsService>();
            // Since these are singletons, any state a service holds lives as long as the container
            // that created it and is shared by every caller.
            builder.RegisterType<DirivEventsService>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// An empty subclass. Its only effect is a runtime type different from AnalyticsModule,
        /// which makes the inherited Load stop after the four core services.
        /// </summary>
        public class V3 : AnalyticsModule
        {
        }

        /// <summary>
        /// Identical in behaviour to V3. Keeping a separate type lets a container register this
        /// module distinctly while still getting only the four core services.
        /// </summary>
        public class V4 : AnalyticsModule
        {
        }

        /// <summary>
        /// Like the other two subclasses, it takes the early return in Load. Adding a Load override
        /// here would replace that behaviour unless it calls base.Load.
        /// </summary>
        public class Migration : AnalyticsModule
        {
        }
    }
}
