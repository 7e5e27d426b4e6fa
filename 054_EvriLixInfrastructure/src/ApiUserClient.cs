/*
 * Builds the user record from two requests made one after the other: the user fetched through the
 * API client, then its plan replaced by the plan UserSubscriptionChecker derives from the user's
 * services.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Infrastructure.Upgrade;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure
{
    [AppScope(Scope.PerApplicationLife)]
    public class ApiUserClient : IApiUserClient
    {
        private readonly IApiClient _apiClient;
        private readonly UserSubscriptionChecker _userSubscriptionChecker;

        public ApiUserClient(IApiClient apiClient, UserSubscriptionChecker userSubscriptionChecker)
        {
            _apiClient = apiClient;
            _userSubscriptionChecker = userSubscriptionChecker;
        }

        public async Task<User> GetUser(CancellationToken token)
        {
            var user = await _apiClient.GetUser(token);
            // This overwrites whatever plan the user request returned, so callers such as the
            // upgrade check see the plan derived from the services.
            user.UserPlan = await _userSubscriptionChecker.GetUserPlan(token);
            return user;
        }
    }
}
