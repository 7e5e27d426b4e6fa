using System.Threading.Tasks;
using Melranex.Communication.Ipc.Chaining.Abstract;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Internal;

namespace Melranex.Communication.Ipc.Chaining.Interceptors
{
    internal static class GzipHeader
    {
        public const string Name = "Compression";
        public const string Value = "gzip";

        public static bool IsSet(System.Collections.Generic.Dictionary<string, string> headers) =>
            headers != null && headers.TryGetValue(Name, out var value) && value == Value;
    }

    /// <summary>
    /// Compresses each request payload with gzip, marked by a "Compression=gzip" header, and
    /// decompresses a response that carries the same header.
    /// </summary>
    public class GzipClientInterceptor : ClientInterceptorBase
    {
        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            return Decompress(base.ExecuteRequest(Compress(request)));
        }

        public override async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            return Decompress(await base.ExecuteRequestAsync(Compress(request)));
        }

        private static IpcRequest Compress(IpcRequest request)
        {
            var headers = new System.Collections.Generic.Dictionary<string, string>(request.Headers) { [GzipHeader.Name] = GzipHeader.Value };
            return new IpcRequest { Method = request.Method, Headers = headers, Payload = request.Payload.Compress() };
        }

        private static IpcResponse Decompress(IpcResponse response)
        {
            if (GzipHeader.IsSet(response.Headers))
            {
                response.Headers.Remove(GzipHeader.Name);
                response.Response = response.Response.Decompress();
            }

            return response;
        }
    }

    /// <summary>
    /// Decompresses a request marked "Compression=gzip" and compresses its response the same way;
    /// other requests pass unchanged.
    /// </summary>
    public class GzipServerInterceptor : ServerInterceptorBase
    {
        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            return GzipHeader.IsSet(request.Headers) ? Compress(base.ExecuteRequest(Decompress(request))) : base.ExecuteRequest(request);
        }

        public override async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            return GzipHeader.IsSet(request.Headers) ? Compress(await base.ExecuteRequestAsync(Decompress(request))) : await base.ExecuteRequestAsync(request);
        }

        private static IpcRequest Decompress(IpcRequest request)
        {
            var headers = new System.Collections.Generic.Dictionary<string, string>(request.Headers);
            headers.Remove(GzipHeader.Name);
            return new IpcRequest { Method = request.Method, Headers = headers, Payload = request.Payload.Decompress() };
        }

        private static IpcResponse Compress(IpcResponse response)
        {
            response.Headers[GzipHeader.Name] = GzipHeader.Value;
            response.Response = response.Response.Compress();
            return response;
        }
    }
}
