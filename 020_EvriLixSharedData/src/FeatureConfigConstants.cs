/*
 * Holds feature config flag names and timing values: a one-hour cache refresh and a five-minute
 * forced-update poll interval.
 */
using System;

namespace EvriLix.Shared.Data;

public static class FeatureConfigConstants
{
    public const string FORCE_UPDATE_CONFIG_NAME = "UpdateIsForced";
    public const string THUMBNAIL_MIGRATION_ENABLED_CONFIG_NAME = "ThumbnailMigrationEnabled";

    public static readonly TimeSpan CACHE_REFRESH_TIME = TimeSpan.FromHours(1);
    public static readonly TimeSpan FORCED_UPDATE_POLL_INTERVAL = TimeSpan.FromMinutes(5);
}
