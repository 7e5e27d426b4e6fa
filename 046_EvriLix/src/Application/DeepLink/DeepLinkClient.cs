using Autofac;
using EvriLix.Core.gRPC;
using EvriLix.Ioc;
using EvriLix.SysTray.Services.DeepLink;

namespace EvriLix.Application.DeepLink
{
    /// <summary>
    /// Hands the sign-in link of a launch to the tray, which signs in and reports back to the running
    /// app. It runs before the app's container exists, so it builds its own client chain to the tray.
    /// </summary>
    public class DeepLinkClient
    {
        /// <summary>
        /// Waits for the tray to take the link, so the launch can exit afterwards.
        /// </summary>
        public void HandleDeepLink(string[] args)
        {
            var clientRouter = new ContainerBuilder().BuildGrpcClientChain(AutofacBootstrapper.GetGrpcClient, true);
            clientRouter.Get<IDeepLinkTrayGrpcService>().HandleDeepLink(args).GetAwaiter().GetResult();
        }
    }
}
