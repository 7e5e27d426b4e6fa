using System.Collections.Generic;
using Melranex.Communication.Ipc.Chaining.Builders.Abstract;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Chaining.Routing.Client;
using Melranex.Communication.Ipc.Chaining.Transport;

namespace Melranex.Communication.Ipc.Chaining.Routing.Builders
{
    /// <summary>
    /// Client chain: interceptors in the order added, ending in the transport client.
    /// </summary>
    public class ChainableRoutingIpcClientBuilder : ChainBuilderBase<ChainableRoutingIpcClient, IClientInterceptor, ITransportClient>
    {
        protected override ChainableRoutingIpcClient Build(IReadOnlyList<IClientInterceptor> interceptors, ITransportClient terminal)
        {
            var next = terminal;
            for (var index = interceptors.Count - 1; index >= 0; index--)
            {
                interceptors[index].Next = next;
                next = interceptors[index];
            }

            return new ChainableRoutingIpcClient(next);
        }
    }

    /// <summary>
    /// Server chain: the transport server on the channel hands each request to the interceptors in
    /// the order added, ending in the routing server.
    /// </summary>
    public class ChainableRoutingIpcServerBuilder : ChainBuilderBase<GrpcTransportServer, IServerInterceptor, IServer>
    {
        private readonly string _channelName;

        public ChainableRoutingIpcServerBuilder(string channelName)
        {
            _channelName = channelName;
        }

        protected override GrpcTransportServer Build(IReadOnlyList<IServerInterceptor> interceptors, IServer terminal)
        {
            var next = terminal;
            for (var index = interceptors.Count - 1; index >= 0; index--)
            {
                interceptors[index].Next = next;
                next = interceptors[index];
            }

            return new GrpcTransportServer(_channelName, next);
        }
    }
}
