using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// A handler for authentication at startup of the client. Deprecates the standard <see cref="IAuthHandler"/>.
/// </summary>
public interface IStartupAuthHandler
{
    /// <summary>
    /// Initiates verification and authentication of the current user
    /// </summary>
    Task Authenticate();
}
