using System.Threading.Tasks;

using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts.Authentication
{
    /// <summary>
    /// Windows Hello checks, set-up, removal and unlocking, served by the tray.
    /// </summary>
    public interface IBiometricAuthenticationGrpcService
    {
        Task<bool> IsWindowsHelloAvailable();
        Task<bool> IsWindowsHelloEnabled();
        Task<Result> EnableWindowsHelloLogin();
        Task<Result> DisableWindowsHelloLogin();
        Task<Result> LoginWithWindowsHello();
    }
}
