using System.Threading.Tasks;
using Melranex.Communication.Ipc.Core;

namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// Served by every routing server on its channel: whether it is alive, what it offers, and the
    /// session key exchange.
    /// </summary>
    public interface IMelranexGrpcServerInfo
    {
        Task<string> Ping();

        Task<string> GetCapabilities();

        Task<string[]> ImplementedInterfaces();

        Task<GrpcKeyExchangeResponse> ExchangeKeysAsync(byte[] clientPublicKey);
    }
}
