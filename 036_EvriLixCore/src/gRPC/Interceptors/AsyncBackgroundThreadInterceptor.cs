/*
 * Runs the rest of an asynchronous client chain on the thread pool via Task.Run; the synchronous
 * path is not overridden.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Chaining.Abstract;
using Melranex.Communication.Ipc.Core.Data;

namespace EvriLix.Core.gRPC.Interceptors
{
    public class AsyncBackgroundThreadInterceptor : ClientInterceptorBase
    {
        public override async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            return await Task.Run(() => base.ExecuteRequestAsync(request));
        }
    }
}
