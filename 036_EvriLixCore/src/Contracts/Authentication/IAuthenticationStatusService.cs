using System.Threading.Tasks;

using EvriLix.Data.Enums;

namespace EvriLix.Core.Contracts.Authentication
{
    /// <summary>
    /// The signed-in user's authentication status, as other processes see it.
    /// </summary>
    public interface IAuthenticationStatusService
    {
        Task<AuthenticationStatusEnum> GetAuthenticationStatus();
    }
}
