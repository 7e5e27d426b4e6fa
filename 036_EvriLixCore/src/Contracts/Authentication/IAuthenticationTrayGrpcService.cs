using System.Threading.Tasks;

using EvriLix.Core.Functional;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Contracts.Authentication
{
    /// <summary>
    /// Sign-in calls that the main app makes on the tray; failures come back as a Result.
    /// </summary>
    public interface IAuthenticationTrayGrpcService
    {
        Task<Result> Authenticate(LoginType loginType);
        Task<Result> ValidateMasterPassword(byte[] password);
        /// <summary>
        /// False when the server no longer accepts the session.
        /// </summary>
        Task<bool> VerifyUserAuthenticated();
    }
}
