/*
 * Kinds of analytics message that TriggerMooseAction pairs with a loose payload.
 */
namespace EvriLix.Core.Analytics.Moose
{
    public enum AnalyticsMessageType
    {
        GenericEvent,
        FileEvent,
        SyncEvent,
        NotificationEvent,
        UIElementEvent,
        CloudReconcileEvent,
        LockerContext,
        UserSettingsContext,
    }
}
