/*
 * Checks whether the current user is on a paid plan. It fetches the user with the plan derived
 * from services and returns false for freemium. Otherwise it raises UserSubscriptionChanged with
 * that user and returns true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Upgrade;
using EvriLix.Core.Exception;
using EvriLix.Core.Extensions;
using EvriLix.Core.UserSession;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.Upgrade
{
    [AppScope(Scope.PerApplicationLife, loadOnAppBootstrap: true)]
    public class ApiUpgrader : IApiUpgrader
    {
        private readonly IApiUserClient _apiUserClient;

        public ApiUpgrader(IApiUserClient apiUserClient)
        {
            _apiUserClient = apiUserClient;
        }

        public event EventHandler<UserEventArgs> UserSubscriptionChanged;

        public async Task<bool> CheckIfUpgraded(CancellationToken cancellationToken)
        {
            try
            {
                var user = await _apiUserClient.GetUser(cancellationToken);
                if (user.UserPlan.IsFreemium())
                {
                    return false;
                }

                UserSubscriptionChanged?.Invoke(this, new UserEventArgs(user));
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including cancellation, surfaces as a LockerCoreException that
                // carries only the original message.
                throw new LockerCoreException(e.Message);
            }
        }
    }
}
