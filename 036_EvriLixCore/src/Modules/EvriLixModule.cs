/*
 * Autofac module bases that fix the registration order. Load runs the base Load, then the
 * subclass's RegisterTypes. The IPC variant then calls RegisterGrpcServices, and finally
 * RegisterGrpcClients with the routing client given at construction; RegisterGrpcClients does
 * nothing unless overridden.
 */
using Autofac;
using Melranex.Communication.Ipc.Chaining.Routing.Client;

namespace EvriLix.Core.Modules
{
    public abstract class EvriLixModule : Module
    {
        protected abstract void RegisterTypes(ContainerBuilder builder);

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            RegisterTypes(builder);
        }
    }

    public abstract class EvriLixModuleWithIpc : EvriLixModule
    {
        private readonly ChainableRoutingIpcClient _melranexGrpcClientRouter;

        protected abstract void RegisterGrpcServices(ContainerBuilder builder);

        protected EvriLixModuleWithIpc(ChainableRoutingIpcClient melranexGrpcClientRouter)
        {
            _melranexGrpcClientRouter = melranexGrpcClientRouter;
        }

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            RegisterGrpcServices(builder);
            // Clients are registered last, after types and services, using the router stored at
            // construction.
            RegisterGrpcClients(builder, _melranexGrpcClientRouter);
        }
        protected virtual void RegisterGrpcClients(ContainerBuilder builder, ChainableRoutingIpcClient melranexGrpcClientRouter)
        {
        }
    }
}
