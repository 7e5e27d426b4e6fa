using FeatureConfig.Abstractions;

namespace EvriLix.Shared;

public static class FeatureConfigExtensions
{
    public static async Task<bool> GetUpdateIsForcedFlag(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(feature: "UpdateIsForced", ct: ct, defaultValue: false);
    }

    public static async Task<bool> IsThumbnailMigrationEnabled(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(feature: "ThumbnailMigrationEnabled", ct: ct, defaultValue: false);
    }
}
