using System.Threading;
using System.Threading.Tasks;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// A service that creates an ordered chain of service calls when user unlocks a local account.
/// </summary>
public interface IUnlockChain
{
    /// <summary>
    /// Unlock locally stored account
    /// </summary>
    Task Unlock(SecureValue password, CancellationToken cancellationToken = default);
}
