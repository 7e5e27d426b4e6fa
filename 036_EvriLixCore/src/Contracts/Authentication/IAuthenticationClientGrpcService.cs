using System.Threading.Tasks;

using EvriLix.Core.UserSession;

namespace EvriLix.Core.Contracts.Authentication
{
    /// <summary>
    /// Sign-in events that the tray passes on to the main app.
    /// </summary>
    public interface IAuthenticationClientGrpcService
    {
        Task AuthenticatedWithDeepLink(User user, string errorMessage);
        Task AuthenticationRequestReceivedWithDeepLink();
        Task Unauthenticated();
    }
}
