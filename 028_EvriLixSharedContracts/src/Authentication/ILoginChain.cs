using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// A service that creates an ordered chain of service calls when user logins.
/// </summary>
public interface ILoginChain
{
    /// <summary>
    /// Login OAuth created user to application.
    /// </summary>
    Task Login();
}
