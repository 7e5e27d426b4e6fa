using EvriLix.Shared.Data;

namespace EvriLix.Core;

/// <summary>
/// Published when a file sync operation is blocked.
/// </summary>
public sealed record FileSyncBlockedNotificationEvent : NotificationEvent
{
    /// <summary>
    /// Routes the event to the composer registered for Sync.
    /// </summary>
    public override NotificationCategory Category => NotificationCategory.Sync;
}
