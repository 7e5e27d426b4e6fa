/*
 * Store of string credentials keyed by identifier, where each operation reports success as a bool,
 * plus an asynchronous delete that retries.
 */
using System.Threading.Tasks;

namespace Melranex.Authentication.Interfaces {
    public interface IWindowsCredentialService {
        bool CredentialExists(string identifier);
        bool TryGetCredential(string identifier, out string result);
        bool SaveCredential(string identifier, string value);
        bool DeleteCredential(string identifier);
        Task<bool> DeleteCredentialWithRetry(string identifier);
    }
}
