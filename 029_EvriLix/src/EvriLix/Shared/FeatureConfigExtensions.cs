using FeatureConfig.Abstractions;

namespace EvriLix.Shared;

public static class FeatureConfigExtensions
{
    public static async Task<bool> GetUpdateIsForcedFlag(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(key: "UpdateIsForced", ct: ct, fallback: false);
    }

    public static async Task<bool> IsThumbnailMigrationEnabled(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(key: "ThumbnailMigrationEnabled", ct: ct, fallback: false);
    }
}
