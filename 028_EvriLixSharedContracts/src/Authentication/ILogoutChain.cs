using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// A service that creates an ordered chain of service calls when user logs out.
/// </summary>
public interface ILogoutChain
{
    /// <summary>
    /// Logout from the account, clearing tokens and destroy other data.
    /// </summary>
    Task Logout();
}
