/*
 * Wires the migration feature into Autofac. RegisterTypes adds the migration services and handlers
 * as single instances. RegisterGrpcServices exposes LockerMigrationService, and
 * RegisterGrpcClients adds a client for ILockerMigrationUiService that is routed through the
 * router given to the constructor.
 */
using Autofac;
using Melranex.Communication.Ipc.Helpers;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using EvriLix.Cloud.NLSync;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Core.Migration;
using EvriLix.Core.Modules;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Migration.ProcessManagers;
using EvriLix.Migration.Services;
using EvriLix.Migration.Services.AuthChainHandlers;

namespace EvriLix.Migration
{
    public class MigrationModule : EvriLixModuleWithIpc
    {
        public MigrationModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter) { }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            builder.RegisterType<LockerV1MigrationService>().As<ILockerV1MigrationService>().SingleInstance();
            builder.RegisterType<NLSyncClientManager>().As<INLSyncClientManager>().SingleInstance();
            builder.RegisterType<LockerV2MigrationService>().As<ILockerV2MigrationService>().SingleInstance();
            builder.RegisterType<MigrationStartService>().As<IMigrationStartService>().SingleInstance();
            // AsImplementedInterfaces registers it under both notification handler interfaces, so
            // MasterPasswordEntered and LockersUpdated reach this one shared instance; being a
            // single instance is what lets the flag set by the first notification be seen by the
            // second.
            builder.RegisterType<UnlockProcessManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LegacyKeysService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<LegacyKeysChainHandler>().As<IChainHandler>().SingleInstance();
        }
        
        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            ContainerBuilderExtensions.RegisterGrpcServiceType<LockerMigrationService>(builder);
        }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            ContainerBuilderExtensions.RegisterClientOfType<ILockerMigrationUiService>(builder, ipcClientRouter);
        }
    }
}
