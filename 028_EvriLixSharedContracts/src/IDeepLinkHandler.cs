/*
 * Processes a deep link, given as a URL string, asynchronously.
 */
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IDeepLinkHandler
{
    Task ProcessDeepLink(string deepLinkUrl);
}
