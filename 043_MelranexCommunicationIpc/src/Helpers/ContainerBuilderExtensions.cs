using Autofac;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Chaining.Routing.Server;

namespace Melranex.Communication.Ipc.Helpers
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Registers a service that this process serves over IPC: one instance, which the routing
        /// server receives among the <see cref="IGrpcServiceBuilder"/>s (as a <see cref="ServedType"/>,
        /// routed by the service interfaces it implements) and which this process's own classes
        /// take through those interfaces. A class that the process has already registered as itself (a
        /// program's scan of its marked classes) keeps that registration, and that instance is served.
        /// </summary>
        public static void RegisterGrpcServiceType<T>(this ContainerBuilder builder)
        {
            builder.RegisterType<T>().AsSelf().AsImplementedInterfaces().SingleInstance().IfNotRegistered(typeof(T));
            builder.Register(context => new ServedType(context.Resolve<T>())).As<IGrpcServiceBuilder>().SingleInstance();
        }

        /// <summary>
        /// Registers T as a client that calls the other process's service of that interface
        /// through the client chain.
        /// </summary>
        public static void RegisterClientOfType<T>(this ContainerBuilder builder, ChainableRoutingIpcClient clientRouter)
            where T : class
        {
            builder.Register(context => clientRouter.Get<T>()).As<T>().SingleInstance();
        }
    }
}
