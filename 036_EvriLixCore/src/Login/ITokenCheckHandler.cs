using System.Threading.Tasks;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Login
{
    /// <summary>
    /// The UI side's handler that the tray tells when it starts and finishes checking a sign-in
    /// token.
    /// </summary>
    public interface ITokenCheckHandler
    {
        Task TokenCheckStarted(LoginType loginType);

        Task TokenCheckFinished();
    }
}
