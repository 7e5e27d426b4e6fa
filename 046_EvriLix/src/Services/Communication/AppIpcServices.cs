/*
 * Starts the injected gRPC transport server as soon as it is constructed and disposes it in
 * Dispose; the routing server is only kept as a reference.
 */
using System;
using Melranex.Communication.Ipc.Chaining.Routing.Server;
using Melranex.Communication.Ipc.Chaining.Transport;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.Communication
{
    [AppScope(Scope.Shared)]
    public sealed class AppIpcServices : IDisposable
    {
        private readonly ChainableRoutingIpcServer _routingServer;
        private GrpcTransportServer _ipcServer;

        public AppIpcServices(GrpcTransportServer ipcServer, ChainableRoutingIpcServer routingServer)
        {
            _ipcServer = ipcServer;
            _routingServer = routingServer;
            _ipcServer.Start();
        }

        public void Dispose()
        {
            // Nulling the field afterwards turns a repeated Dispose into a no-op through the
            // null-conditional call.
            _ipcServer?.Dispose();
            _ipcServer = null;
        }
    }
}
