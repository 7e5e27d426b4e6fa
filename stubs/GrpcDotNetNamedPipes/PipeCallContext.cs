// Stand-in for GrpcDotNetNamedPipes (see NamedPipeServer.cs): the call context handed to a server
// method.
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    internal sealed class PipeCallContext : ServerCallContext
    {
        private readonly string _method;
        private readonly CancellationToken _token;
        private readonly Metadata _trailers = new Metadata();

        public PipeCallContext(string method, CancellationToken token)
        {
            _method = method;
            _token = token;
        }

        protected override string MethodCore => _method;
        protected override string HostCore => ".";
        protected override string PeerCore => "pipe";
        protected override DateTime DeadlineCore => DateTime.MaxValue;
        protected override Metadata RequestHeadersCore => new Metadata();
        protected override CancellationToken CancellationTokenCore => _token;
        protected override Metadata ResponseTrailersCore => _trailers;
        protected override Status StatusCore { get; set; }
        protected override WriteOptions WriteOptionsCore { get; set; }
        protected override AuthContext AuthContextCore => null;

        protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions options) =>
            throw new NotSupportedException();

        protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
    }
}
