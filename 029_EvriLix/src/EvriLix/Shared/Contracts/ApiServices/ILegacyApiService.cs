/*
 * Declares two cancellable asynchronous calls: one fetches a containers count, the other an array
 * of legacy keychain responses.
 */
using EvriLix.Shared;

namespace EvriLix.Shared.Contracts.ApiServices;

internal interface ILegacyApiService
{
    Task<ContainersCountResponse> GetContainersCount(CancellationToken cancellationToken = default);

    Task<LegacyKeychainResponse[]> GetLegacyKeychains(CancellationToken cancellationToken = default);
}
