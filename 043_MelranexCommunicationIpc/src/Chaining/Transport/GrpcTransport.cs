using System;
using System.Threading.Tasks;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using Melranex.Communication.Ipc.Annotations.Utilities;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Internal;
using Newtonsoft.Json;

namespace Melranex.Communication.Ipc.Chaining.Transport
{
    /// <summary>
    /// The one gRPC method that carries chained requests over the named pipe; requests and
    /// responses travel as JSON.
    /// </summary>
    internal static class GrpcTransportMethod
    {
        public static readonly Method<IpcRequest, IpcResponse> ExecuteRequest = new Method<IpcRequest, IpcResponse>(
            MethodType.Unary, "ChainableRoutingIpc", "ExecuteRequest", Json<IpcRequest>(), Json<IpcResponse>());

        private static Marshaller<T> Json<T>() => Marshallers.Create(
            value => System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)),
            bytes => JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(bytes)));
    }

    /// <summary>
    /// Sends each request to the server on the named channel (pipe) of this machine.
    /// </summary>
    public class GrpcTransportClient : ITransportClient
    {
        private readonly CallInvoker _channel;

        public GrpcTransportClient(string channelName)
        {
            ChannelName = channelName;
            _channel = new NamedPipeChannel(".", channelName);
        }

        public string ChannelName { get; }

        public IpcResponse ExecuteRequest(IpcRequest request)
        {
            return _channel.BlockingUnaryCall(GrpcTransportMethod.ExecuteRequest, null, new CallOptions(), request);
        }

        public async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            return await _channel.AsyncUnaryCall(GrpcTransportMethod.ExecuteRequest, null, new CallOptions(), request);
        }
    }

    /// <summary>
    /// Serves the named channel once started: each request goes to the head of the server chain.
    /// </summary>
    public class GrpcTransportServer : IDisposable
    {
        private readonly string _channelName;
        private readonly IServer _server;
        private NamedPipeServer _pipeServer;

        public GrpcTransportServer(string channelName, IServer server)
        {
            _channelName = channelName;
            _server = server;
        }

        public void Start()
        {
            _pipeServer = PipeServerFactory.Create(_channelName);
            _pipeServer.ServiceBinder.AddMethod(GrpcTransportMethod.ExecuteRequest,
                (UnaryServerMethod<IpcRequest, IpcResponse>)((request, context) => _server.ExecuteRequestAsync(request)));
            _pipeServer.Start();
            ChannelUtilities.SelfAddChannel(_channelName);
        }

        public void Dispose()
        {
            if (_pipeServer != null)
            {
                ChannelUtilities.SelfRemoveChannel(_channelName);
                _pipeServer.Dispose();
                _pipeServer = null;
            }
        }
    }
}
