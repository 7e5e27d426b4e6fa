/*
 * Declares a single Task operation that takes the user's UserPlan value.
 */
using System.Threading.Tasks;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Topics.Subscription
{
    public interface ISubscriptionEventsService
    {
        Task SaveUserSubscriptionStatus(UserPlan userPlan);
    }
}
