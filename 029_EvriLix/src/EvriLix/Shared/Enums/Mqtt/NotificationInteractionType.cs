/*
 * Enumerates what happened to a notification: clicked, cleared, disabled or processed.
 */
namespace EvriLix.Shared.Enums.Mqtt;

internal enum NotificationInteractionType
{
    Clicked,
    Cleared,
    Disabled,
    Processed
}
