using ImpromptuInterface;

namespace Melranex.Communication.Ipc.Routing.Client
{
    /// <summary>
    /// Hands out clients of service interfaces served on one channel; all clients of a router
    /// share its circuit-breaking connection.
    /// </summary>
    public class MelranexGrpcClientRouter
    {
        private readonly CircuitBreakerIpcClient _ipcClient;

        public MelranexGrpcClientRouter(string channelName)
        {
            _ipcClient = new CircuitBreakerIpcClient(channelName);
        }

        public T Get<T>() where T : class
        {
            return Impromptu.ActLike<T>(new ClientInterface<T>(_ipcClient));
        }
    }
}
