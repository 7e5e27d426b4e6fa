using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Core.Modules;
using EvriLix.Core.Topics.AccountManagement;
using EvriLix.Core.Topics.AccountSettings;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.Topics.BusinessInvite;
using EvriLix.Core.Topics.Feedback;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Core.Topics.ForceUpdate;
using EvriLix.Core.Topics.KeyChainIdentityMigration;
using EvriLix.Core.Topics.LockerMigration;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.Topics.UserJourney;
using EvriLix.Core.Topics.UserOnboarding;
using EvriLix.Core.Wrappers;
using EvriLix.Core.Topics.Restoration;
using EvriLix.Core.Topics.AppLifecycle;
using EvriLix.Core.Topics.Sync;

namespace EvriLix.AnalyticsUI.ModuleInfra
{
    /// <summary>
    /// Encapsulates the Analytics-related IPC Client registrations into Autofac.
    /// </summary>
    public class AnalyticsModule : EvriLixModuleWithIpc
    {
        /// <summary>
        /// Constructor for AnalyticsModule
        /// </summary>
        public AnalyticsModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter)
        {
        }

        /// <summary>
        /// Left empty because the module contributes no local types of its own.
        /// </summary>
        protected override void RegisterTypes(ContainerBuilder builder)
        {
        }

        /// <summary>
        /// Left empty because the module hosts no services; every event goes out through the
        /// clients registered below.
        /// </summary>
        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
        }

        /// <summary>
        /// This module only consumes the background service, so its whole contribution to the
        /// container is this set of clients.
        /// </summary>
        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            RegisterAnalyticsTopicServices(builder, ipcClientRouter);
        }

        /// <summary>
        /// Registers one IPC client per event interface, all sharing the same router passed in
        /// through the constructor. Each interface appears exactly once; if it were registered
        /// twice, Autofac would resolve the later registration by default. An event interface that
        /// is missing here cannot be resolved from the container, so a new event topic needs its
        /// own line.
        /// </summary>
        private void RegisterAnalyticsTopicServices(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            // Wrapper interfaces and plain event-service interfaces are registered with the same
            // call. The order of these lines carries no meaning, since each registers a distinct
            // interface.
            builder.RegisterClientOfType<IFileEventsWrapper>(ipcClientRouter);
            builder.RegisterClientOfType<ICloudFileEventsService>(ipcClientRouter);
            
            builder.RegisterClientOfType<ILockerEventsWrapper>(ipcClientRouter);
            builder.RegisterClientOfType<IUserOnboardingLockerEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IUserJourneyEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IAccountSettingsEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IForceUpdateEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IBusinessInviteEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<ILockerShareEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IShareLockerViaLinkEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IKeyChainIdentityMigrationEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IAuthEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<ICloudLockerEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<ILockerMigrationEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IAccountManagementEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IUserOnboardingEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IRecoveryKeyEventsWrapper>(ipcClientRouter);
            builder.RegisterClientOfType<IAppLifecycleEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IRestorationEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<ISyncEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IFeedbackEventsService>(ipcClientRouter);
            builder.RegisterClientOfType<IShareFileViaLinkEventsService>(ipcClientRouter);
        }
    }
}
