/*
 * Turns the backend's service list into a UserSubscription. The premium entry decides the
 * subscription type and expiry date. For paid users, the quota is compared with the largest plan
 * to decide whether an upgrade is still possible.
 */
using EvriLix.Authentication.Contracts.Users;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Services.Users;

/// <summary>
///     Provides methods to manage user's subscriptions through backend API.
/// </summary>
internal class UserSubscriptionService : IUserSubscriptionService {
    private const int SERVICE_PREMIUM_ID = 2;

    private readonly IUserApiService _userApiService;
    private readonly IQuotaProvider _quotaProvider;

    /// <summary>
    ///     Initializes a new instance of <see cref="UserSubscriptionService" /> class.
    /// </summary>
    public UserSubscriptionService(IUserApiService userApiService, IQuotaProvider quotaProvider) {
        _quotaProvider = quotaProvider;
        _userApiService = userApiService;
    }

    /// <inheritdoc />
    public async Task<UserSubscription> GetUserSubscription(bool skipQuota,
        CancellationToken cancellationToken = default) {
        var services = await _userApiService.GetUserServicesSilent(cancellationToken);

        var userSubscription = services.FirstOrDefault(s => s.ServiceId == SERVICE_PREMIUM_ID);

        // A missing premium entry and an inactive one both map to Free, yet TerminatesAt still
        // takes ExpiresAt from an inactive entry.
        var subscriptionType = userSubscription is not { Active: true } ? UserSubscriptionType.Free : userSubscription.SubscriptionType;

        // Because of short-circuiting, the plan and quota requests run only for paid users when
        // skipQuota is false.
        var canBeUpgraded = subscriptionType == UserSubscriptionType.Free || skipQuota || await CanBeUpgraded(cancellationToken);

        return new UserSubscription {
            Type = subscriptionType,
            TerminatesAt = userSubscription?.ExpiresAt,
            CanBeUpgraded = canBeUpgraded
        };
    }

    private async Task<bool> CanBeUpgraded(CancellationToken cancellationToken = default) {
        try {
            var allPlans = await _userApiService.GetAllPlans(cancellationToken);

            var maxPlan = allPlans.MaxBy(x => x.PlanQuota.QuotaInBytes)?.PlanQuota.QuotaInBytes;

            var quota = await _quotaProvider.GetQuota(cancellationToken);

            // Example: plans of 500 GB and 3 TB with a quota limit of 3 TB give false, since the
            // user already holds the largest quota.
            return quota.Limit != maxPlan;
        } catch (Exception) {
            // Defaulting to true in the order to show upgrade banner (if should be shown)
            return true;
        }
    }
}
