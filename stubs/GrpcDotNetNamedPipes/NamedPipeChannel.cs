// Stand-in for GrpcDotNetNamedPipes (see NamedPipeServer.cs): the client side, a CallInvoker that
// makes each unary call over a new connection to the server's pipe.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeChannel : CallInvoker
    {
        private readonly string _serverName;
        private readonly string _pipeName;
        /// <summary>
        /// How long a call waits for the server's pipe, in milliseconds.
        /// </summary>
        private const int ConnectionTimeout = 3000;

        public NamedPipeChannel(string serverName, string pipeName)
        {
            _serverName = serverName;
            _pipeName = pipeName;
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            return CallAsync(method, options, request).GetAwaiter().GetResult();
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            var cts = CancellationTokenSource.CreateLinkedTokenSource(options.CancellationToken);
            var call = CallAsync(method, options.WithCancellationToken(cts.Token), request);
            return new AsyncUnaryCall<TResponse>(call, Task.FromResult(new Metadata()),
                () => call.IsCompletedSuccessfully ? Status.DefaultSuccess : new Status(StatusCode.Unknown, string.Empty),
                () => new Metadata(), () => cts.Cancel());
        }

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request) =>
            throw new NotSupportedException("Only unary calls go over the pipe.");

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options) =>
            throw new NotSupportedException("Only unary calls go over the pipe.");

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options) =>
            throw new NotSupportedException("Only unary calls go over the pipe.");

        private async Task<TResponse> CallAsync<TRequest, TResponse>(Method<TRequest, TResponse> method, CallOptions options, TRequest request)
        {
            var token = options.CancellationToken;
            using (var pipe = new NamedPipeClientStream(_serverName, PipeNames.Local(_pipeName), PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                try
                {
                    await pipe.ConnectAsync(ConnectionTimeout, token);
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException)
                {
                    throw new RpcException(new Status(StatusCode.Unavailable, $"Pipe '{_pipeName}' is not served.", ex));
                }
                catch (OperationCanceledException)
                {
                    throw new RpcException(new Status(StatusCode.Cancelled, "The call was cancelled."));
                }

                var payload = method.RequestMarshaller.Serializer(request);
                var writer = new BinaryWriter(pipe);
                writer.Write(method.FullName);
                writer.Write(payload.Length);
                writer.Write(payload);
                writer.Flush();

                try
                {
                    var answer = await Task.Run(() =>
                    {
                        var reader = new BinaryReader(pipe);
                        var code = (StatusCode)reader.ReadInt32();
                        var detail = reader.ReadString();
                        return (code, detail, bytes: reader.ReadBytes(reader.ReadInt32()));
                    }).WaitAsync(token);

                    if (answer.code != StatusCode.OK)
                    {
                        throw new RpcException(new Status(answer.code, answer.detail));
                    }

                    return method.ResponseMarshaller.Deserializer(answer.bytes);
                }
                catch (OperationCanceledException)
                {
                    throw new RpcException(new Status(StatusCode.Cancelled, "The call was cancelled."));
                }
                catch (EndOfStreamException ex)
                {
                    throw new RpcException(new Status(StatusCode.Unavailable, $"Pipe '{_pipeName}' closed during the call.", ex));
                }
            }
        }
    }
}
