using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Tunables for batching toast notifications.
/// </summary>
public sealed record NotificationPolicy
{
    /// <summary>
    /// One shared instance; properties are init-only, so derive variants with a with-expression,
    /// e.g. Default with { Window = TimeSpan.FromSeconds(5) }.
    /// </summary>
    public static NotificationPolicy Default { get; } = new();

    /// <summary>Length of the batch window.</summary>
    public TimeSpan Window { get; init; } = TimeSpan.FromSeconds(3);

    /// <summary>Upper cap on events surfaced per batch.</summary>
    public int MaxBatchSize { get; init; } = 100;

    /// <summary>
    /// Gap after which the burst total is reset.
    /// </summary>
    public TimeSpan BurstResetGap { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>Toast collapsing scope.</summary>
    public ToastCollapseScope CollapseScope { get; init; } = ToastCollapseScope.PerAggregationKey;

    /// <summary>Whether the toast expires on reboot.</summary>
    public bool ExpiresOnReboot { get; init; }

    /// <summary>Optional auto-expire timeout for the toast.</summary>
    public TimeSpan? Expiration { get; init; }
}
