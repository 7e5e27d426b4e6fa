using System.Threading.Tasks;

using EvriLix.Data.Enums;

namespace EvriLix.Core.Contracts.Authentication
{
    /// <summary>
    /// The tray's authentication service: the status of the signed-in user and the automatic sign-in at start.
    /// </summary>
    public interface IAuthenticationService
    {
        Task<AuthenticationStatusEnum> GetAuthenticationStatus();
        Task AutomaticUserAuthentication();
    }
}
