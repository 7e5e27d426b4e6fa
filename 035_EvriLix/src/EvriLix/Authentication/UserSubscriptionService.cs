/*
 * Derives the user's subscription from their service list. The entry with service id 2, if active,
 * supplies the type; otherwise the user is Freemium. Upgrade eligibility is true for Freemium,
 * when skipQuota is set, or when the current quota limit differs from the largest plan quota. The
 * plan and quota requests are made only for paid types without skipQuota.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

internal class UserSubscriptionService : IUserSubscriptionService
{
    private const int SERVICE_PREMIUM_ID = 2;
    private readonly IUserApiService _userApiService;
    private readonly IQuotaProvider _quotaProvider;

    public UserSubscriptionService(
        IUserApiService userApiService,
        IQuotaProvider quotaProvider)
    {
        _quotaProvider = quotaProvider;
        _userApiService = userApiService;
    }

    public async Task<UserSubscription> GetUserSubscription(bool skipQuota, CancellationToken cancellationToken = default)
    {
        var services = await _userApiService.GetUserServicesSilent(cancellationToken);
        var userSubscription = services.FirstOrDefault(s => s.ServiceId == SERVICE_PREMIUM_ID);
        // A missing entry or Active false gives Freemium, but TerminatesAt still takes ExpiresAt
        // from an inactive entry.
        var subscriptionType = userSubscription is { Active: true }
            ? userSubscription.SubscriptionType
            : UserSubscriptionType.Freemium;

        // Short-circuits, so CanBeUpgraded, and its two requests, only run for a paid type with
        // skipQuota false.
        var canBeUpgraded = subscriptionType == UserSubscriptionType.Freemium || skipQuota || await CanBeUpgraded(cancellationToken);

        return new UserSubscription
        {
            Type = subscriptionType,
            TerminatesAt = userSubscription?.ExpiresAt,
            CanBeUpgraded = canBeUpgraded
        };
    }

    private async Task<bool> CanBeUpgraded(CancellationToken cancellationToken = default)
    {
        try
        {
            var plans = await _userApiService.GetAllPlans(cancellationToken);
            var maxPlan = plans.MaxBy(x => x.PlanQuota.QuotaInBytes)?.PlanQuota.QuotaInBytes;
            var quota = (await _quotaProvider.GetQuota(cancellationToken))!.Limit;
            // Example: with plan quotas of 500 and 3000 bytes, a limit of 3000 gives false and a
            // limit of 500 gives true; an empty plan list makes maxPlan null and the result true.
            return quota != maxPlan;
        }
        catch (Exception)
        {
            // Any failure, including a null quota dereferenced above, defaults to upgradeable.
            return true;
        }
    }
}
