/*
 * Derives the user's plan from the list of services the API returns for that user.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Data.Enums;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.Upgrade
{
    [AppScope(Scope.PerApplicationLife, false)]
    public class UserSubscriptionChecker
    {
        private readonly IApiClient _apiClient;
        private const int SERVICE_PREMIUM_ID = 2;
        private const int SERVICE_BUSINESS_ID = 3;

        public UserSubscriptionChecker(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<UserPlan> GetUserPlan(CancellationToken token)
        {
            var services = await _apiClient.GetUserServices(token);
            return GetUserService(services);
        }

        private UserPlan GetUserService(System.Collections.Generic.IList<UserService> services)
        {
            // The first service whose id equals SERVICE_PREMIUM_ID or SERVICE_BUSINESS_ID decides
            // the plan. Example: ids [1, 3] pick the id-3 entry and return its SubscriptionType,
            // while [1] gives Freemium. When two entries match, their order in the list decides
            // which one is used.
            var userService =
                services.FirstOrDefault(
                    s => s.ServiceId == SERVICE_PREMIUM_ID || s.ServiceId == SERVICE_BUSINESS_ID);
            if (userService == null)
            {
                return UserPlan.Freemium;
            }

            return userService.SubscriptionType;
        }
    }
}
