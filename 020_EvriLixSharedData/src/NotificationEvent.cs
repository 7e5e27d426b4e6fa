namespace EvriLix.Shared.Data;

/// <summary>
/// Base type for notifications collected into a <see cref="NotificationBatch"/>.
/// </summary>
public abstract record NotificationEvent
{
    /// <summary>Category of this event.</summary>
    public abstract NotificationCategory Category { get; }

    /// <summary>
    /// Optional sub-key for grouping events. Empty by default.
    /// </summary>
    public virtual string AggregationKey => string.Empty;
}
