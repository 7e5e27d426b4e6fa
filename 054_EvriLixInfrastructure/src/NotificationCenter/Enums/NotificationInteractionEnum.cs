/*
 * Possible interactions with a notification: clicked, cleared, disabled or processed.
 */
namespace EvriLix.Infrastructure.NotificationCenter.Enums
{
    public enum NotificationInteractionEnum
    {
        Clicked,
        Cleared,
        Disabled,
        Processed
    }
}
