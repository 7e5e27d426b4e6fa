/*
 * Each time UserKeyChainUnlocked is published, this asks the subscription checker for the user's
 * plan, passing the cancellation token along, and stores the result on the current user.
 * Exceptions from the checker propagate to the publisher.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Events;
using EvriLix.Infrastructure.Upgrade;

namespace Melranex.Authentication.Services.UserSession
{
    public class CurrentUserPlanService : INotificationHandler<UserKeyChainUnlocked>
    {
        private readonly ICurrentUser _currentUser;
        private readonly UserSubscriptionChecker _userSubscriptionChecker;

        public CurrentUserPlanService(ICurrentUser currentUser, UserSubscriptionChecker userSubscriptionChecker)
        {
            _currentUser = currentUser;
            _userSubscriptionChecker = userSubscriptionChecker;
        }

        public async Task Handle(UserKeyChainUnlocked notification, CancellationToken cancellationToken)
        {
            await ValidateUserPlan(cancellationToken);
        }

        private async Task ValidateUserPlan(CancellationToken cancellationToken)
        {
            UserPlan userPlan = await _userSubscriptionChecker.GetUserPlan(cancellationToken);
            _currentUser.SetUserPlan(userPlan);
        }
    }
}
