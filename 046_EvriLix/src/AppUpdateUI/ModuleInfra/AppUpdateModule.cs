using Autofac;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.AppUpdateUI.Interfaces.ForceUpdate;
using EvriLix.AppUpdateUI.Services.ForceUpdate;
using EvriLix.AppUpdateUI.ViewModels.ForceUpdate;
using EvriLix.Core.Modules;
using EvriLix.ForceUpdate.ViewModels;
using EvriLix.Services.UpdaterService;

namespace EvriLix.AppUpdateUI.ModuleInfra
{
    /// <summary>
    /// The app's side of updating: serves the updater's callbacks, which the tray relays, through
    /// UpdaterGrpcService.
    /// </summary>
    public class AppUpdateModule : EvriLixModuleWithIpc
    {
        public AppUpdateModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter) { }

        /// <summary>
        /// The forced-update overlay and its screens; one activation service is both the shell's
        /// gate and the service that the tray steers the screens through.
        /// </summary>
        protected override void RegisterTypes(ContainerBuilder builder)
        {
            builder.RegisterType<ForceUpdateActivatonService>().As<IForceUpdateActivatonService>().As<IGrpcServiceBuilder>().SingleInstance();
            builder.RegisterType<ForceUpdateContainerViewModel>().SingleInstance();
            builder.RegisterType<ForceUpdateAppViewModel>().SingleInstance();
            builder.RegisterType<ForceUpdatingViewModel>().SingleInstance();
            builder.RegisterType<SuccessfulForceUpdateViewModel>().SingleInstance();
            builder.RegisterType<ForceUpdateRestartToUpdateViewModel>().SingleInstance();
            builder.RegisterType<ForceUpdateRestartDeviceViewModel>().SingleInstance();
        }

        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            builder.RegisterGrpcServiceType<UpdaterGrpcService>();
        }
    }
}
