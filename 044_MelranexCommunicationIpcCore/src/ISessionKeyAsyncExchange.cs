/*
 * Asynchronous contract that takes public key bytes and returns a task yielding the key exchange
 * result.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Core.Data;

namespace Melranex.Communication.Ipc.Core
{
    public interface ISessionKeyAsyncExchange
    {
        Task<KeyExchangeResult> ExchangeSessionKeysAsync(byte[] publicKeyBytes);
    }
}
