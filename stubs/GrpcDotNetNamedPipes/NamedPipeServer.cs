// Stand-in for GrpcDotNetNamedPipes (gRPC over named pipes; no registry serves it): unary gRPC calls
// between processes on this machine over System.IO.Pipes. One connection carries one call: the
// client writes the method's full name and the request bytes, the server answers with the status
// code, its detail and the response bytes.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeServerOptions
    {
        /// <summary>
        /// Access rules of the pipe (Windows only).
        /// </summary>
        public PipeSecurity PipeSecurity { get; set; }
    }

    public class NamedPipeServer : IDisposable
    {
        private readonly string _pipeName;
        private readonly NamedPipeServerOptions _options;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly ConcurrentDictionary<string, Func<byte[], ServerCallContext, Task<byte[]>>> _handlers =
            new ConcurrentDictionary<string, Func<byte[], ServerCallContext, Task<byte[]>>>();

        public NamedPipeServer(string pipeName)
            : this(pipeName, new NamedPipeServerOptions())
        {
        }

        public NamedPipeServer(string pipeName, NamedPipeServerOptions options)
        {
            _pipeName = pipeName ?? throw new ArgumentNullException(nameof(pipeName));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            ServiceBinder = new Binder(this);
        }

        public ServiceBinderBase ServiceBinder { get; }

        public void Start()
        {
            // The first listening instance exists before Start returns, so a client can connect at once.
            var first = CreateStream();
            Task.Run(() => AcceptLoop(first));
        }

        public void Dispose()
        {
            if (!_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }
        }

        private NamedPipeServerStream CreateStream()
        {
            var name = PipeNames.Local(_pipeName);
            if (OperatingSystem.IsWindows() && _options.PipeSecurity != null)
            {
                return NamedPipeServerStreamAcl.Create(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, _options.PipeSecurity);
            }

            return new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private async Task AcceptLoop(NamedPipeServerStream stream)
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    await stream.WaitForConnectionAsync(_cts.Token);
                }
                catch (Exception)
                {
                    stream.Dispose();
                    return;
                }

                var connected = stream;
                _ = Task.Run(async () =>
                {
                    using (connected)
                    {
                        try
                        {
                            await HandleConnection(connected);
                        }
                        catch (IOException)
                        {
                            // The client went away mid-call.
                        }
                    }
                });
                stream = CreateStream();
            }

            stream.Dispose();
        }

        /// <summary>
        /// Reads one call from the connected client, runs its handler and writes the answer.
        /// </summary>
        protected virtual async Task HandleConnection(NamedPipeServerStream pipeStream)
        {
            var reader = new BinaryReader(pipeStream);
            var writer = new BinaryWriter(pipeStream);
            var method = reader.ReadString();
            var request = reader.ReadBytes(reader.ReadInt32());

            var status = Status.DefaultSuccess;
            var response = new byte[0];
            if (!_handlers.TryGetValue(method, out var handler))
            {
                status = new Status(StatusCode.Unimplemented, $"Method '{method}' is not served.");
            }
            else
            {
                try
                {
                    response = await handler(request, new PipeCallContext(method, _cts.Token));
                }
                catch (RpcException ex)
                {
                    status = ex.Status;
                }
                catch (Exception ex)
                {
                    status = new Status(StatusCode.Unknown, "Exception was thrown by handler. " + ex.Message);
                }
            }

            writer.Write((int)status.StatusCode);
            writer.Write(status.Detail ?? string.Empty);
            writer.Write(response.Length);
            writer.Write(response);
            writer.Flush();
            // Held open until the client has read the answer and closed its end.
            await pipeStream.ReadAsync(new byte[1], 0, 1, _cts.Token);
        }

        private sealed class Binder : ServiceBinderBase
        {
            private readonly NamedPipeServer _server;

            public Binder(NamedPipeServer server)
            {
                _server = server;
            }

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            {
                _server._handlers[method.FullName] = async (bytes, context) =>
                    method.ResponseMarshaller.Serializer(await handler(method.RequestMarshaller.Deserializer(bytes), context));
            }
        }
    }

    /// <summary>
    /// Pipe names as the system takes them: elsewhere than on Windows a pipe is a socket file, whose
    /// name cannot hold '/'.
    /// </summary>
    internal static class PipeNames
    {
        public static string Local(string pipeName) => OperatingSystem.IsWindows() ? pipeName : pipeName.Replace('/', '_');
    }
}
