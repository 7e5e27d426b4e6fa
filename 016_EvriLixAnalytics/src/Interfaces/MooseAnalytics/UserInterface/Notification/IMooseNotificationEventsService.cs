/*
 * Contract for notification events: opening, showing and closing one. Each takes a notification
 * category, a free-form item name and an item value string, and returns a result code.
 */
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.Interfaces.MooseAnalytics.UserInterface.Notification
{
    public interface IMooseNotificationEventsService
    {
        AnalyticsAppResult OpenNotification(
            DalnerioNotificationCategory itemCategory,
            string itemName,
            string itemValue
        );

        AnalyticsAppResult ShowNotification(
            DalnerioNotificationCategory itemCategory,
            string itemName,
            string itemValue
        );

        AnalyticsAppResult CloseNotification(
            DalnerioNotificationCategory itemCategory,
            string itemName,
            string itemValue
        );
    }
}
