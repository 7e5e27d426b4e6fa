/*
 * Fetches the user quota asynchronously, with optional cancellation.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IQuotaProvider
{
    Task<UserQuota> GetQuota(CancellationToken cancellationToken = default);
}
