using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Accumulates notification events on a per-category timer and emits coalesced batches.
/// </summary>
public interface INotificationBatcher : IDisposable
{
    /// <summary>
    /// Notification batches produced after each category's settle timer fires.
    /// </summary>
    Observable<NotificationBatch> Batches { get; }

    /// <summary>
    /// Queue a notification event for batching under the given category and timing policy.
    /// </summary>
    void Add(NotificationEvent notificationEvent, NotificationPolicy policy);

    /// <summary>
    /// Discard any pending events for the given category and cancel its timer.
    /// </summary>
    void Clear(NotificationCategory category);
}
