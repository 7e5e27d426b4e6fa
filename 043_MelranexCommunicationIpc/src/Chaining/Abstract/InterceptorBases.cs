using System.Threading.Tasks;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Core.Data;

namespace Melranex.Communication.Ipc.Chaining.Abstract
{
    /// <summary>
    /// A client interceptor that passes each request on unchanged; subclasses override what they
    /// handle and call the base to go on.
    /// </summary>
    public abstract class ClientInterceptorBase : IClientInterceptor
    {
        public ITransportClient Next { get; set; }

        public virtual IpcResponse ExecuteRequest(IpcRequest request) => DoExecuteRequest(request);

        public virtual Task<IpcResponse> ExecuteRequestAsync(IpcRequest request) => DoExecuteRequestAsync(request);

        protected IpcResponse DoExecuteRequest(IpcRequest request) => Next.ExecuteRequest(request);

        protected Task<IpcResponse> DoExecuteRequestAsync(IpcRequest request) => Next.ExecuteRequestAsync(request);
    }

    /// <summary>
    /// A server interceptor that passes each request on unchanged; subclasses override what they
    /// handle and call the base to go on.
    /// </summary>
    public abstract class ServerInterceptorBase : IServerInterceptor
    {
        public IServer Next { get; set; }

        public virtual IpcResponse ExecuteRequest(IpcRequest request) => DoExecuteRequest(request);

        public virtual Task<IpcResponse> ExecuteRequestAsync(IpcRequest request) => DoExecuteRequestAsync(request);

        protected IpcResponse DoExecuteRequest(IpcRequest request) => Next.ExecuteRequest(request);

        protected Task<IpcResponse> DoExecuteRequestAsync(IpcRequest request) => Next.ExecuteRequestAsync(request);
    }
}
