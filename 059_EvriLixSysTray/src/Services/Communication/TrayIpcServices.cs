using System;
using Melranex.Communication.Ipc.Chaining.Routing.Server;
using Melranex.Communication.Ipc.Chaining.Transport;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Communication
{
    /// <summary>
    /// Serves the tray's gRPC services (the server chain that the container registers) while the
    /// tray runs, as the main app's AppIpcServices does.
    /// </summary>
    [AppScope(Scope.SingleInstance, false)]
    public sealed class TrayIpcServices : IDisposable
    {
        private readonly ChainableRoutingIpcServer _routingServer;
        private GrpcTransportServer _ipcServer;

        public TrayIpcServices(GrpcTransportServer ipcServer, ChainableRoutingIpcServer routingServer)
        {
            _ipcServer = ipcServer;
            _routingServer = routingServer;
            _ipcServer.Start();
        }

        public void Dispose()
        {
            _ipcServer?.Dispose();
            _ipcServer = null;
        }
    }
}
