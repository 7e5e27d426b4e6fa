using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Formats notification batches into a user-visible <see cref="ToastRequest"/>.
/// </summary>
public interface INotificationComposer
{
    /// <summary>
    /// The category this composer handles.
    /// </summary>
    NotificationCategory Category { get; }

    /// <summary>
    /// Timing policy for this category. Used by the batcher to configure per-category timers.
    /// </summary>
    NotificationPolicy Policy { get; }

    /// <summary>
    /// Format a notification batch into a user-visible toast.
    /// </summary>
    ToastRequest Compose(NotificationBatch batch);
}
