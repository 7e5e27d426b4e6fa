using System.Threading.Tasks;
using Melranex.Communication.Ipc.Core.Data;

namespace Melranex.Communication.Ipc.Chaining.Interfaces
{
    /// <summary>
    /// What sends a request on the client side: the transport at the end of the chain, or the
    /// next interceptor before it.
    /// </summary>
    public interface ITransportClient
    {
        IpcResponse ExecuteRequest(IpcRequest request);

        Task<IpcResponse> ExecuteRequestAsync(IpcRequest request);
    }

    /// <summary>
    /// A client-side link that handles a request on its way to <see cref="Next"/>.
    /// </summary>
    public interface IClientInterceptor : ITransportClient
    {
        ITransportClient Next { get; set; }
    }

    /// <summary>
    /// What answers a request on the server side: the routing server at the end of the chain, or
    /// the next interceptor before it.
    /// </summary>
    public interface IServer
    {
        IpcResponse ExecuteRequest(IpcRequest request);

        Task<IpcResponse> ExecuteRequestAsync(IpcRequest request);
    }

    /// <summary>
    /// A server-side link that handles a request on its way to <see cref="Next"/>.
    /// </summary>
    public interface IServerInterceptor : IServer
    {
        IServer Next { get; set; }
    }
}
