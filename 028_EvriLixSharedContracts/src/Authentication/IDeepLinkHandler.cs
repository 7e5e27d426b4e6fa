using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// Provides deep-link handling of external redirection to Client
/// </summary>
public interface IDeepLinkHandler
{
    /// <summary>
    /// Process Deep Link
    /// </summary>
    /// <param name="deepLinkUrl">Deep Link to be processed</param>
    Task ProcessDeepLink(string deepLinkUrl);
}
