/*
 * Per-user Windows Hello contract: check support and enablement, store a user secret, get it back
 * through authentication as a Result, and disable it.
 */
using System.Threading.Tasks;

using Melranex.SecureData;

using EvriLix.Core.Functional;

namespace Melranex.Authentication.Interfaces {
    public interface IBiometricAuthenticationService {
        Task<bool> IsWindowsHelloSupported();
        Task<bool> IsWindowsHelloEnabled(string userId);
        Task SetUp(string userId, SecureValue userSecret);
        Task<Result<SecureValue>> AuthenticateUser(string userId);
        Task Disable(string userId);
    }
}
