/*
 * Registers this module's view model, services and IPC endpoints in an Autofac container, building
 * on a base module that receives the routing IPC client through the constructor. RegisterTypes
 * wires the local services as singletons. RegisterGrpcServices exposes three services over gRPC.
 * RegisterGrpcClients adds a client for retrieving the current user, created through the same
 * router.
 */
using Autofac;
using JetBrains.Annotations;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Helpers;
using EvriLix.AuthenticationUI.Interfaces;
using EvriLix.AuthenticationUI.Interfaces.AuthChain;
using EvriLix.AuthenticationUI.Interfaces.UserSession;
using EvriLix.AuthenticationUI.Services;
using EvriLix.AuthenticationUI.Services.AuthChain;
using EvriLix.AuthenticationUI.Services.DeepLink;
using EvriLix.AuthenticationUI.Services.UserSession;
using EvriLix.AuthenticationUI.ViewModels;
using EvriLix.Core.Modules;
using EvriLix.Core.UserSession.Interface;

namespace EvriLix.AuthenticationUI.ModuleInfra
{
    [UsedImplicitly]
    public class AuthenticationUiModule : EvriLixModuleWithIpc
    {
        public AuthenticationUiModule(ChainableRoutingIpcClient ipcClientRouter)
            : base(ipcClientRouter)
        {
        }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            // The view model is a single instance, so the singleton dialog service always sets
            // ContinueAction on the same view model that it shows.
            builder.RegisterType<ConfirmMasterPasswordViewModel>().SingleInstance();
            builder.RegisterType<AuthenticationDialogService>().As<IAuthenticationDialogService>().SingleInstance();

            builder.RegisterType<AuthChainPreProcessor>().As<IAuthChainPreProcessor>().SingleInstance();
            builder.RegisterType<SessionControlService>().As<ISessionControlService>().SingleInstance();

            // AutoActivate creates the instance when the container is built, even though no other
            // type registered here depends on it.
            builder.RegisterType<SessionControlNotificationService>().AsSelf().AutoActivate().SingleInstance();
        }

        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            builder.RegisterGrpcServiceType<CurrentUserGrpcService>();
            // SessionControlService is registered both as ISessionControlService above and as a
            // gRPC service here.
            builder.RegisterGrpcServiceType<SessionControlService>();
            builder.RegisterGrpcServiceType<DeepLinkClientGrpcService>();
        }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            builder.RegisterClientOfType<ICurrentUserRetrievalGrpcService>(ipcClientRouter);
        }
    }
}
