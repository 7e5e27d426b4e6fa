using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.Core.Modules;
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

        protected override void RegisterTypes(ContainerBuilder builder) { }

        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            builder.RegisterGrpcServiceType<UpdaterGrpcService>();
        }
    }
}
