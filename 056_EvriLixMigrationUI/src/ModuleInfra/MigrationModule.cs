/*
 * Registers the migration services and view models with Autofac, exposes the migration UI service
 * over gRPC, and registers a client for the locker migration service on the IPC router given to
 * the constructor. Most services are single instances, so every consumer shares one copy and its
 * state.
 */
using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Core.Modules;
using EvriLix.Core.Migration;
using EvriLix.Data.Client.Contracts;
using EvriLix.MigrationUI.Services;
using EvriLix.MigrationUI.ViewModels;
using EvriLix.UIControls.Interfaces;
using EvriLix.MigrationUI.Contracts;
using ILockerMigrationManager = EvriLix.MigrationUI.Services.ILockerMigrationManager;

namespace EvriLix.MigrationUI.ModuleInfra
{
    public class MigrationModule : EvriLixModuleWithIpc
    {
        public MigrationModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter)
        {
        }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            // One instance serves both ILockerMigrationManager interfaces, so UI-side callers and
            // data-client callers read and change the same locker dictionary and flags.
            builder.RegisterType<LockerMigrationManager>()
                .As<ILockerMigrationManager>()
                .As<EvriLix.Data.Client.Contracts.ILockerMigrationManager>()
                .SingleInstance();

            builder.RegisterType<LockerMigrationStarter>()
                .As<ILockerMigrationStarter>()
                .SingleInstance();

            // Both validators register as IFeatureLockerActionValidator; resolving that service
            // alone gives the last one registered, while resolving a collection gives both.
            builder.RegisterType<LockerMigrationAllowedActionValidator>()
                .As<IFeatureLockerActionValidator>()
                .SingleInstance();

            builder.RegisterType<LockerChecksumAllowedActionValidator>()
                .As<IFeatureLockerActionValidator>()
                .SingleInstance();

            builder.RegisterType<LockerMigrationProgressService>()
                .AsSelf()
                .SingleInstance();

            // Without SingleInstance, each resolve creates a new intro view model.
            builder.RegisterType<MigrationIntroViewModel>()
                .AsSelf()
                .As<IMigrationIntroViewModel>();

            builder.RegisterType<MigrationTooltipViewModel>()
                .AsSelf();

            // All four explorer view models register as IFileExplorerContainer, so resolving a
            // collection of that service yields all four.
            builder.RegisterType<V1LockerMigratingExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();

            builder.RegisterType<V1LockerExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();

            builder.RegisterType<V2LockerMigratingExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();

            builder.RegisterType<V2LockerExplorerViewModel>()
                .As<IFileExplorerContainer>()
                .SingleInstance();

            builder.RegisterType<MigrationSideBarItemViewModel>()
                .AsSelf()
                .As<IMigrationSideBarItemViewModel>();
        }

        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            // Exposes LockerMigrationUiService as the gRPC endpoint that receives migration
            // events.
            builder.RegisterGrpcServiceType<LockerMigrationUiService>();
        }
        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            builder.RegisterClientOfType<ILockerMigrationService>(ipcClientRouter);
        }
    }
}
