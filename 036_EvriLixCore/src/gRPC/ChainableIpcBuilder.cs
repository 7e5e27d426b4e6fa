/*
 * Wires the encrypted, compressed IPC chains into an Autofac container. BuildGrpcClientChain
 * stacks client interceptors over one lazily created transport, registers the builder and returns
 * the built client. RegisterGrpcServerChain registers a singleton session manager, routing server,
 * server chain builder and transport server, each resolved on demand. Both chains use gzip and
 * AES-CBC stages, and the server lists those two stages in the reverse order of the client.
 */
using System;
using Autofac;
using Melranex.Communication.Ipc.Chaining.Builders;
using Melranex.Communication.Ipc.Chaining.Builders.Abstract;
using Melranex.Communication.Ipc.Chaining.Encryption;
using Melranex.Communication.Ipc.Chaining.Encryption.Interceptors;
using Melranex.Communication.Ipc.Chaining.Encryption.Interfaces;
using Melranex.Communication.Ipc.Chaining.Interceptors;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Chaining.Routing.Builders;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Chaining.Routing.Server;
using Melranex.Communication.Ipc.Chaining.Transport;
using EvriLix.Core.gRPC.Interceptors;

namespace EvriLix.Core.gRPC
{
    public static class ChainableIpcBuilder
    {
        private const string CAPABILITIES_PARAMETER_NAME = "capabilities";

        private const int MAX_RETRY_COUNT = 3;

        public static ChainableRoutingIpcClient BuildGrpcClientChain(this ContainerBuilder containerBuilder,
            Func<GrpcTransportClient> grpcTransportClientFactory, bool applyAsyncInterceptor)
        {
            // Lazy makes the factory run at most once, on first use, so the chain's terminal and
            // the encryption session manager share one transport.
            var client = new Lazy<GrpcTransportClient>(grpcTransportClientFactory);
            ChainBuilderBase<ChainableRoutingIpcClient, IClientInterceptor, ITransportClient> builder =
                new ChainableRoutingIpcClientBuilder();
            // When requested, the background-thread interceptor is added first, ahead of every
            // other stage.
            if (applyAsyncInterceptor)
            {
                builder = builder.Add<AsyncBackgroundThreadInterceptor>();
            }

            builder = builder.Add<GzipClientInterceptor>()
                .Add<TemporaryRetryClientInterceptor>(MAX_RETRY_COUNT)
                .Add<AesCbcEncryptionClientInterceptor>(() => new ClientSessionManagerBuilder()
                    .Terminate(() => client.Value)
                    .Build())
                .Add<ErrorLoggingClientInterceptor>()
                .Terminate(() => client.Value);

            // The builder itself is kept in the container as a single auto-activated instance, and
            // Build then creates the client that is returned.
            containerBuilder.RegisterInstance(builder).AsSelf().SingleInstance().AutoActivate();

            return builder.Build();
        }

        public static void RegisterGrpcServerChain(this ContainerBuilder builder, string channelName)
        {
            builder.RegisterType<ServerSessionManager>()
                .As<IServerSessionManager>()
                .SingleInstance();

            // The channel name is passed as the routing server's "capabilities" constructor
            // argument.
            builder.RegisterType<ChainableRoutingIpcServer>()
                .WithParameter(CAPABILITIES_PARAMETER_NAME, channelName)
                .As<IServer>()
                .AsSelf()
                .SingleInstance();

            builder.Register(context => new ChainableRoutingIpcServerBuilder(channelName)
                    .Add<ErrorLoggingServerInterceptor>()
                    .Add<AesCbcEncryptionServerInterceptor>(context.Resolve<IServerSessionManager>())
                    .Add<GzipServerInterceptor>()
                    .Terminate(context.Resolve<IServer>()) as ChainableRoutingIpcServerBuilder)
                .AsSelf()
                .SingleInstance();

            // Because the registration is a singleton, the server builder's Build runs once per
            // container, on the first resolve of GrpcTransportServer.
            GrpcTransportServer BuildServer(IComponentContext context) =>
                context.Resolve<ChainableRoutingIpcServerBuilder>().Build();
            builder.Register(BuildServer)
                .AsSelf()
                .SingleInstance();
        }
    }
}
