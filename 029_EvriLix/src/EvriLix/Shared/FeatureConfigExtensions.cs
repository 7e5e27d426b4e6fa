/*
 * Wraps named feature-flag lookups on IFeatureConfig so callers read each setting through a typed
 * method instead of a key string. Each method awaits GetValue with a fixed key and a fallback, so
 * every boolean flag is off and the batch threshold is 10 whenever the configuration supplies no
 * value.
 */
using FeatureConfig.Abstractions;

namespace EvriLix.Shared;

public static class FeatureConfigExtensions
{
    public static async Task<bool> GetUpdateIsForcedFlag(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(feature: "UpdateIsForced", ct: ct, defaultValue: false);
    }

    public static async Task<bool> GetNpsEnabledFlag(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(feature: "NpsEnabled", ct: ct, defaultValue: false);
    }

    public static async Task<bool> GetFeedbackVisibleFlag(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        // Reads the "FeedbackEnabled" key, whose name differs from the method's.
        return await featureConfig.GetValue<bool>(feature: "FeedbackEnabled", ct: ct, defaultValue: false);
    }

    public static async Task<int> GetFeedbackBatchThreshold(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<int>(feature: "FeedbackBatchThreshold", ct: ct, defaultValue: 10);
    }

    public static async Task<bool> IsThumbnailMigrationEnabled(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(feature: "ThumbnailMigrationEnabled", ct: ct, defaultValue: false);
    }
}
