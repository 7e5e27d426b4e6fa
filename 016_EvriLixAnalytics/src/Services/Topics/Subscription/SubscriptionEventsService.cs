/*
 * Records the user's plan as a Subscription event. ToAnalyticsLabel turns the plan into the label
 * sent with the SubscriptionStatus action, and the event fires before a completed task is
 * returned.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.Subscription;
using EvriLix.Data.Enums;

namespace EvriLix.Analytics.Services.Topics.Subscription;

public class SubscriptionEventsService : ISubscriptionEventsService
{
    public Task SaveUserSubscriptionStatus(UserPlan userPlan)
    {
        AnalyticsTriggers.FireEvent(
            category: AnalyticsCategory.Subscription,
            action: AnalyticsAction.SubscriptionStatus,
            label: userPlan.ToAnalyticsLabel());

        return Task.CompletedTask;
    }
}
