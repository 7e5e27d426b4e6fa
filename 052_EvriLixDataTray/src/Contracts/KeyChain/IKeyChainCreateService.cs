/*
 * Declares two asynchronous creation operations, each taking a SecureValue and reporting success
 * as a bool.
 */
using System.Threading.Tasks;

using Melranex.SecureData;

namespace EvriLix.Data.Tray.Contracts.KeyChain;

public interface IKeyChainCreateService
{
    Task<bool> CreateKeyChain(SecureValue recoveryKey);

    Task<bool> CreateMasterPassword(SecureValue password);
}
