using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// A handler of possible authentication
/// </summary>
public interface IAuthHandler
{
    /// <summary>
    /// Initiates the authentication
    /// </summary>
    Task Authenticate();
}
