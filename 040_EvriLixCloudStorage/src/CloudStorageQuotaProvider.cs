/*
 * Turns the API quota response into a UserQuota and adds the used share of the limit.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.CloudStorage;

internal class CloudStorageQuotaProvider(ICloudStorageApiService cloudStorageApiService) : IQuotaProvider
{
    public async Task<UserQuota> GetQuota(CancellationToken cancellationToken = default)
    {
        GetQuotaResponse response = (await cloudStorageApiService.GetQuota(cancellationToken))!;

        return new UserQuota
        {
            Available = response.Available,
            Limit = response.Limit,
            Used = response.Used,
            UsedFraction = (double)response.Used / response.Limit
        };
    }
}
