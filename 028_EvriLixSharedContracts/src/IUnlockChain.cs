/*
 * Unlocks asynchronously with a password held as a SecureValue; cancellation is optional.
 */
using System.Threading;
using System.Threading.Tasks;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts;

public interface IUnlockChain
{
    Task Unlock(SecureValue password, CancellationToken cancellationToken = default);
}
