/*
 * Turns the storage API's quota response into the shared UserQuota model. It copies the three
 * counts and derives the used fraction from them.
 */
using EvriLix.CloudStorage.Contracts;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.CloudStorage.Services;

internal class CloudStorageQuotaProvider : IQuotaProvider
{
    private readonly ICloudStorageApiService _cloudStorageApiService;

    public CloudStorageQuotaProvider(ICloudStorageApiService cloudStorageApiService)
    {
        _cloudStorageApiService = cloudStorageApiService;
    }

    public async Task<UserQuota> GetQuota(CancellationToken cancellationToken = default)
    {
        var apiResponse = await _cloudStorageApiService.GetQuota(cancellationToken);

        // The cast forces floating-point division, so 250 used of 1000 gives 0.25 rather than 0. A
        // Limit of 0 yields infinity or NaN instead of throwing.
        var quota = new UserQuota
        {
            Available = apiResponse.Available,
            Limit = apiResponse.Limit,
            Used = apiResponse.Used,
            UsedFraction = (double) apiResponse.Used / apiResponse.Limit
        };

        return quota;
    }
}
