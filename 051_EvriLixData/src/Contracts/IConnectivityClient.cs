using System.Threading.Tasks;

namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// Whether the backend can be reached; a forced check skips any cached answer.
    /// </summary>
    public interface IConnectivityClient
    {
        Task<bool> IsInternetConnectionAvailable(bool forceCheck = false);

        Task VerifyAuthenticationToken();
    }
}
