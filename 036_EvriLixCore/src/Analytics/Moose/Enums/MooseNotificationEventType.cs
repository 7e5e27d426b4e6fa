/*
 * Kinds of Moose notification event: shown, opened or hidden.
 */
namespace EvriLix.Core.Analytics.Moose.Enums
{
    public enum MooseNotificationEventType
    {
        HideNotification,
        OpenNotification,
        ShowNotification,
    }
}
