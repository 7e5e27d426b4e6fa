/*
 * Names the ways a user can act on a notification.
 */
namespace EvriLix.Infrastructure.NotificationCenter.Enums;

internal enum NotificationInteractionType
{
    Clicked,
    Cleared,
    Disabled,
    Processed
}
