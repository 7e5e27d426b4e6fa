/*
 * Registers the cloud module's view models with the Autofac container for the IPC-enabled module
 * base. Side bar item view models get a new instance on each resolve, while the corrupted-locker
 * popup and the location-move progress view model are single shared instances. Several menu items
 * are registered under one interface, so a consumer can resolve all of them as a collection; the
 * sync settings parent receives both sync mode items this way.
 */
#region

using Autofac;
using Caliburn.Micro;
using EvriLix.Core.Modules;

using Melranex.Communication.Ipc.Chaining.Routing.Client;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.CloudUI.ViewModels;
using EvriLix.CloudUI.ViewModels.MenuItems;
using EvriLix.CloudUI.Interfaces;
using EvriLix.UIControls.ViewModels.LeftSideBar;

#endregion

namespace EvriLix.CloudUI.ModuleInfra
{
    public class CloudModule : EvriLixModuleWithIpc
    {
        public CloudModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter)
        {
        }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            // Registered under both the interface and its own type with Autofac's default
            // per-dependency lifetime, so each resolve yields a new instance.
            builder.RegisterType<CloudLockerSideBarItemViewModel>()
                .As<ICloudLockerSideBarItemViewModel>()
                .AsSelf();
            builder.RegisterType<InaccessibleLockerSideBarItemViewModel>()
                .As<IInaccessibleLockerSideBarItemViewModel>()
                .AsSelf();
            builder.RegisterType<LockerCorruptedPopupViewModel>()
                .AsSelf()
                .SingleInstance();

            RegisterMenuItems(builder);
        }

        /// <summary>
        /// Both gRPC overrides register nothing for this module.
        /// </summary>
        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
        }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
        }

        private void RegisterMenuItems(ContainerBuilder builder)
        {
            // InstancePerDependency gives every consumer its own item; two types share each of the
            // three menu interfaces, so an IEnumerable of that interface yields both.
            builder.RegisterType<ConvertToCloudMenuItemViewModel>()
                .InstancePerDependency()
                .As<ILocalLockerMenuItemViewModel>();
            builder.RegisterType<ConvertToCloudSeparatorMenuItem>()
                .InstancePerDependency()
                .As<ILocalLockerMenuItemViewModel>();
            builder.RegisterType<CloudAndLocallyMenuItemViewModel>()
                .InstancePerDependency()
                .As<ISyncSettingsMenuItemViewModel>();
            builder.RegisterType<CloudOnlyMenuItemViewModel>()
                .InstancePerDependency()
                .As<ISyncSettingsMenuItemViewModel>();
            builder.RegisterType<ConvertToLocalMenuItemViewModel>()
                .InstancePerDependency()
                .As<ICloudLockerMenuItemViewModel>();
            builder.RegisterType<SyncSettingsMenuItemViewModel>()
                .InstancePerDependency()
                .As<ICloudLockerMenuItemViewModel>();
            builder.RegisterType<LockersLocationMoveProgressViewModel>()
                .AsSelf()
                .SingleInstance();
        }
    }
}
