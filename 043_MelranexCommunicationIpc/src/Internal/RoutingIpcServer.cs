using System;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using Melranex.Communication.Grpc.Routing;
using Melranex.Communication.Ipc.Annotations.Utilities;
using Melranex.Communication.Ipc.Chaining.Encryption;

namespace Melranex.Communication.Ipc.Internal
{
    /// <summary>
    /// The routed call's one gRPC method, with protobuf messages.
    /// </summary>
    internal static class RoutingIpcMethod
    {
        public static readonly Method<RoutableIpcRequest, RoutableIpcResponse> ExecuteRequest = new Method<RoutableIpcRequest, RoutableIpcResponse>(
            MethodType.Unary, "RoutingIpc", "ExecuteRequest",
            Marshallers.Create(r => r.ToByteArray(), RoutableIpcRequest.Parser.ParseFrom),
            Marshallers.Create(r => r.ToByteArray(), RoutableIpcResponse.Parser.ParseFrom));
    }

    /// <summary>
    /// Serves routed calls on a named channel and keeps the sessions its clients set up by key
    /// exchange; each request goes to <see cref="OnExecuteRequest"/>.
    /// </summary>
    internal class RoutingIpcServer : IDisposable
    {
        private readonly string _channel;
        private readonly ServerSessionManager _sessions = new ServerSessionManager();
        private readonly NamedPipeServer _server;

        public RoutingIpcServer(string channel)
        {
            _channel = channel;
            _server = PipeServerFactory.Create(channel);
            _server.ServiceBinder.AddMethod(RoutingIpcMethod.ExecuteRequest,
                (UnaryServerMethod<RoutableIpcRequest, RoutableIpcResponse>)((request, context) => OnExecuteRequest(request)));
            _server.Start();
        }

        public Func<RoutableIpcRequest, Task<RoutableIpcResponse>> OnExecuteRequest { get; set; }

        public Core.RpcSession CreateNewSession(byte[] clientPublicKey)
        {
            try
            {
                return _sessions.CreateSession(clientPublicKey);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
        }

        public Core.RpcSession GetSession(byte[] sessionToken) => _sessions.GetSession(sessionToken);

        public bool IsSessionValid(byte[] sessionToken) => GetSession(sessionToken) != null;

        public void ClearAllSessions() => _sessions.Clear();

        public void Dispose()
        {
            ChannelUtilities.SelfRemoveChannel(_channel);
            _server.Dispose();
        }
    }

    /// <summary>
    /// Sends routed calls to the server on a named channel; CancelExecution cancels the calls
    /// under way.
    /// </summary>
    internal class RoutingIpcClient : IDisposable
    {
        private readonly NamedPipeChannel _channel;
        private System.Threading.CancellationTokenSource _cts = new System.Threading.CancellationTokenSource();

        public RoutingIpcClient(string channelName)
        {
            _channel = new NamedPipeChannel(".", channelName);
        }

        public RoutableIpcResponse ExecuteRequest(RoutableIpcRequest request)
        {
            return _channel.BlockingUnaryCall(RoutingIpcMethod.ExecuteRequest, null, new CallOptions(cancellationToken: _cts.Token), request);
        }

        public async Task<RoutableIpcResponse> ExecuteRequestAsync(RoutableIpcRequest request)
        {
            return await _channel.AsyncUnaryCall(RoutingIpcMethod.ExecuteRequest, null, new CallOptions(cancellationToken: _cts.Token), request);
        }

        public void CancelExecution()
        {
            var cancelled = _cts;
            _cts = new System.Threading.CancellationTokenSource();
            cancelled.Cancel();
            cancelled.Dispose();
        }

        public void Dispose()
        {
            _cts.Cancel();
            _cts.Dispose();
        }
    }
}
