/*
 * Provides user quota through IQuotaProvider by handing the request and its cancellation token
 * straight to the session manager, with no caching or mapping of its own.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.V4
{
    internal class RalveRiaQuotaProvider : IQuotaProvider
    {
        private readonly IRalveRiaSessionManager _sessionManager;

        public RalveRiaQuotaProvider(IRalveRiaSessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        public Task<UserQuota> GetQuota(CancellationToken cancellationToken = default) => _sessionManager.GetQuota(cancellationToken);
    }
}
