/*
 * Thin adapter over the API client that offers a connection check, which can be forced, and a
 * token check that only requests the current user, both sent without cancellation.
 */
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Data.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure
{
    [AppScope(Scope.PerApplicationLife, registerAsInterface: true, loadOnAppBootstrap: true)]
    public class ConnectivityClient : IConnectivityClient
    {
        private readonly IApiClient _apiClient;

        public ConnectivityClient(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<bool> IsInternetConnectionAvailable(bool forceCheck = false)
        {
            return await _apiClient.ConnectionCheck(CancellationToken.None, forceCheck);
        }

        public async Task VerifyAuthenticationToken()
        {
            // The returned user is discarded, so only the outcome of the request matters here.
            await _apiClient.GetUser(CancellationToken.None);
        }
    }
}
