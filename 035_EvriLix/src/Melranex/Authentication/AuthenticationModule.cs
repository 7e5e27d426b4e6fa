/*
 * Registers the tray's authentication services with Autofac: identity cryptography, the auth chain
 * and its handlers, the key chain services, user and notification services, the gRPC services this
 * process hosts, and the gRPC clients it calls through the IPC router. Every type added here with
 * RegisterType is a single instance, so all consumers in the container share one object per
 * registration. RegisterTypes calls the three public helpers for the chain, its handlers and the
 * key chain services. The router given to the constructor goes to the base module, and
 * RegisterGrpcClients receives it again as a parameter.
 */
using Autofac;
using Authentication.Services;
using Melranex.Authentication.Interfaces;
using Melranex.Authentication.Interfaces.Api;
using Melranex.Authentication.Services.AuthCoR;
using Melranex.Authentication.Services.AuthChainHandlers;
using Melranex.Authentication.Services.KeyChain;
using EvriLix.Core.Extensions;
using EvriLix.Core.Modules;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Contracts.RecoveryKey;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Data.Tray.Contracts.Cryptography;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Api;
using EvriLix.Api.Contracts;
using Melranex.Communication.Ipc.AutoFac;
using Melranex.Communication.Ipc.Helpers;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Authentication.Services;
using Melranex.Authentication.Services.Cryptography;
using Melranex.Authentication.Services.UserSession;
using EvriLix.Core.UserSession.Interface;

namespace Melranex.Authentication
{
    public class AuthenticationModule : EvriLixModuleWithIpc
    {
        public AuthenticationModule(ChainableRoutingIpcClient ipcClientRouter) : base(ipcClientRouter)
        {
        }

        protected override void RegisterTypes(ContainerBuilder builder)
        {
            builder.RegisterType<IdentityCryptographyService>()
                .As<IIdentityCryptographyService>()
                .SingleInstance();

            RegisterAuthChain(builder);
            RegisterAuthenticationChainHandlers(builder);
            RegisterKeyChainServices(builder);

            builder.RegisterType<UserDetailsService>()
                .As<IUserDetailsService>()
                .SingleInstance();

            builder.RegisterType<AuthenticatorService>()
                .As<IAuthenticatorService>()
                .SingleInstance();

            // AsImplementedInterfaces exposes it under every interface it implements, which
            // includes INotificationHandler<IdentityUpdateEventReceived>, so it resolves as that
            // notification handler.
            builder.RegisterType<AuthNotificationService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // It is registered both as IApiUserAuthenticator and as its own type. SingleInstance
            // on this one registration makes both resolve to the same object, so the stored
            // verifier and attempt id are shared between them.
            builder.RegisterType<ApiUserAuthenticator>()
                .As<IApiUserAuthenticator>()
                .AsSelf()
                .SingleInstance();

            // AutoActivate makes Autofac construct it when the container is built, so it exists
            // even if nothing resolves it. The same holds for AuthChainMessageHandler.
            builder.RegisterType<CurrentUserNotificationService>()
                .AsImplementedInterfaces()
                .AutoActivate()
                .SingleInstance();

            builder.RegisterType<CurrentUserPlanService>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        public void RegisterAuthChain(ContainerBuilder builder)
        {
            builder.RegisterType<AuthChain>()
                .As<IChain>()
                .SingleInstance();

            builder.RegisterType<AuthChainMessageHandler>()
                .AsImplementedInterfaces()
                .AutoActivate()
                .SingleInstance();
        }

        /// <summary>
        /// These three IChainHandler registrations come back in registration order when
        /// IEnumerable&lt;IChainHandler&gt; is resolved. A single IChainHandler resolves to the
        /// last one, KeyChainUnlockerChainHandler, so reordering these lines changes both results.
        /// </summary>
        public void RegisterAuthenticationChainHandlers(ContainerBuilder builder)
        {
            builder.RegisterType<UserVerificationChainHandler>()
                .As<IChainHandler>()
                .SingleInstance();

            builder.RegisterType<KeyChainAccessorChainHandler>()
                .As<IChainHandler>()
                .SingleInstance();

            builder.RegisterType<KeyChainUnlockerChainHandler>()
                .As<IChainHandler>()
                .SingleInstance();

            // It is registered under its own interfaces rather than explicitly as IChainHandler,
            // so it joins the handler collection only if it implements that interface.
            builder.RegisterType<ResetMasterPasswordChainHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }

        public void RegisterKeyChainServices(ContainerBuilder builder)
        {
            builder.RegisterType<KeyChainLockService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<KeyChainCreateService>()
                .As<IKeyChainCreateService>()
                .SingleInstance();

            builder.RegisterType<KeyChainManager>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<KeyChainRetrieveService>()
                .As<IKeyChainRetrieveService>()
                .SingleInstance();

            builder.RegisterType<KeyChainUpdateService>()
                .As<IKeyChainUpdateService>()
                .SingleInstance();

            builder.RegisterType<KeyChainUnlockService>()
                .As<IKeyChainUnlockService>()
                .SingleInstance();

            // KeychainTrayGrpcService is also registered as a hosted gRPC service in
            // RegisterGrpcServices.
            builder.RegisterNotificationTypes<KeychainTrayGrpcService>();
        }

        /// <summary>
        /// These are the gRPC services this process serves. The client interfaces it calls out to
        /// are registered separately in RegisterGrpcClients.
        /// </summary>
        protected override void RegisterGrpcServices(ContainerBuilder builder)
        {
            builder.RegisterGrpcServiceType<AuthenticationTrayGrpcService>();
            builder.RegisterGrpcServiceType<BiometricAuthenticationGrpcService>();
            builder.RegisterGrpcServiceType<KeychainTrayGrpcService>();
            builder.RegisterGrpcServiceType<AuthChainGrpcService>();
            builder.RegisterGrpcServiceType<CurrentUserRetrievalGrpcService>();
        }

        protected override void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient ipcClientRouter)
        {
            // Each client interface is bound to the routing IPC client, so calls on it go through
            // the router instead of to a local implementation.
            builder.RegisterClientOfType<IAuthScreenActivatorGrpcService>(ipcClientRouter);
            builder.RegisterClientOfType<IRecoveryKeyGeneratorGrpcService>(ipcClientRouter);
            builder.RegisterClientOfType<ICurrentUserGrpcService>(ipcClientRouter);
        }
    }
}
