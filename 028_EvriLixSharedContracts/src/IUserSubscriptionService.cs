/*
 * Fetches the user's subscription asynchronously, possibly null; skipQuota defaults to false and
 * cancellation is optional.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IUserSubscriptionService
{
    Task<UserSubscription?> GetUserSubscription(bool skipQuota = false,
        CancellationToken cancellationToken = default);
}
