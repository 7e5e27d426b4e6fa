/*
 * Gives typed, awaitable reads of five named feature settings so callers never handle the key
 * strings themselves. Each method passes its key constant, the caller's cancellation token and a
 * default argument to GetValue, and returns whatever that call yields.
 */
using System.Threading;
using System.Threading.Tasks;
using FeatureConfig.Abstractions;

namespace EvriLix.Shared.Extensions;

public static class FeatureConfigExtensions
{
    /// <summary>
    /// The keys are passed to GetValue exactly as written, so renaming one changes which stored
    /// setting is read.
    /// </summary>
    private const string FORCE_UPDATE_CONFIG_NAME                       = "UpdateIsForced";
    private const string NPS_CONFIG_NAME                                = "NpsEnabled";
    private const string THUMBNAIL_MIGRATION_ENABLED_CONFIG_NAME        = "ThumbnailMigrationEnabled";
    private const string FEEDBACK_ENABLED_CONFIG_NAME                   = "FeedbackEnabled";
    private const string FEEDBACK_BATCH_THRESHOLD_CONFIG_NAME           = "FeedbackBatchThreshold";

    public static async Task<bool> GetUpdateIsForcedFlag(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(FORCE_UPDATE_CONFIG_NAME, ct, false);
    }

    public static async Task<bool> GetNpsEnabledFlag(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(NPS_CONFIG_NAME, ct, false);
    }

    public static async Task<bool> IsThumbnailMigrationEnabled(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(THUMBNAIL_MIGRATION_ENABLED_CONFIG_NAME, ct, false);
    }

    public static async Task<bool> GetFeedbackVisibleFlag(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        return await featureConfig.GetValue<bool>(FEEDBACK_ENABLED_CONFIG_NAME, ct, false);
    }

    public static async Task<int> GetFeedbackBatchThreshold(this IFeatureConfig featureConfig, CancellationToken ct = default)
    {
        // This is the only non-boolean setting here: it passes 10 as its default argument, where
        // the four flags pass false.
        return await featureConfig.GetValue<int>(FEEDBACK_BATCH_THRESHOLD_CONFIG_NAME, ct, 10);
    }
}
