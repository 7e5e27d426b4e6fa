using System.Threading.Tasks;

namespace EvriLix.Data.Tray.Contracts.KeyChain;

/// <summary>
/// Entry point run after login to load or create the user's key chain.
/// </summary>
public interface IKeyChainRetrieveService
{
    /// <summary>
    /// Gets KeyChain for current login.
    /// If KeyChain isn't available it starts KeyChain creation.
    /// </summary>
    /// <returns>Awaitable task</returns>
    Task RetrieveKeyChainOrStartCreation();
}
