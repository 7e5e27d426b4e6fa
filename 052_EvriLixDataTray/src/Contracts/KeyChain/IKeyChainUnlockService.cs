using System.Threading.Tasks;

using Melranex.SecureData;

using EvriLix.Core.Functional;

namespace EvriLix.Data.Tray.Contracts.KeyChain;

/// <summary>
/// Async unlock paths, either by master password or by stored user secret.
/// </summary>
public interface IKeyChainUnlockService
{
    /// <summary>
    /// isMainApp tells the service whether the caller is the main application; the tray's own
    /// unlock (its menu) leaves it false.
    /// </summary>
    Task<Result> UnlockKeyChainAsync(SecureValue password, bool isMainApp = false);
    Task<Result> UnlockKeyChainWithSecretAsync(SecureValue userSecret);
}
