/*
 * Reports notification show, open and close events. Each method passes the category, name and
 * value unchanged to the base class's three-argument SendAnalytics, which returns
 * ShareStatsDisabled without calling the native function when stats sharing is off.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseAnalytics.UserInterface.Notification;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Contracts;

namespace EvriLix.Analytics.Services.MooseAnalytics.UserInterface.Notification
{
    public class MooseNotificationEventsService : MooseEventsService, IMooseNotificationEventsService
    {
        public MooseNotificationEventsService(IUserSettingsManager userSettingsManager) : base(userSettingsManager)
        {
        }

        /// <summary>
        /// Parameter order here matches the order sent. itemName and itemValue are both strings, so
        /// swapping them at a call site compiles but stores each in the other's field.
        /// </summary>
        public AnalyticsAppResult OpenNotification(
            DalnerioNotificationCategory itemCategory,
            string itemName,
            string itemValue)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_userInterface_notifications_open,
                itemCategory,
                itemName,
                itemValue,
                LogSendingAnalyticsFailure);
        }

        /// <summary>
        /// Identical to OpenNotification except for the native function, so the three methods must
        /// be kept in step whenever the argument list changes.
        /// </summary>
        public AnalyticsAppResult ShowNotification(
            DalnerioNotificationCategory itemCategory,
            string itemName,
            string itemValue)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_userInterface_notifications_show,
                itemCategory,
                itemName,
                itemValue,
                LogSendingAnalyticsFailure);
        }

        public AnalyticsAppResult CloseNotification(
            DalnerioNotificationCategory itemCategory,
            string itemName,
            string itemValue)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_userInterface_notifications_close,
                itemCategory,
                itemName,
                itemValue,
                LogSendingAnalyticsFailure);
        }
    }
}
