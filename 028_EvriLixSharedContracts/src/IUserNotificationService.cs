/*
 * Initializes, publishes notification events, clears them by category, and can be suspended.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IUserNotificationService
{
    void Init();

    void Publish(NotificationEvent notificationEvent);

    void ClearCategory(NotificationCategory category);

    void Suspend();
}
