/*
 * Fetches the user's subscription asynchronously; skipQuota defaults to false.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Users;

public interface IUserSubscriptionService
{
    Task<UserSubscription> GetUserSubscription(bool skipQuota = false, CancellationToken cancellationToken = default);
}
