/*
 * Synchronous contract that takes public key bytes and returns the key exchange result directly.
 */
using Melranex.Communication.Ipc.Core.Data;

namespace Melranex.Communication.Ipc.Core
{
    public interface ISessionKeyExchange
    {
        KeyExchangeResult ExchangeSessionKeys(byte[] publicKeyBytes);
    }
}
