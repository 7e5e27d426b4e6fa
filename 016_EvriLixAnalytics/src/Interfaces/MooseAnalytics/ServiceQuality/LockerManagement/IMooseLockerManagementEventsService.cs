/*
 * Contract for locker-level events: create, share with an existing or a new user, delete, open,
 * convert to cloud or local, and rename. Each method takes an event status, an event trigger and
 * the affected locker, and returns an AnalyticsAppResult. Unlike the content-management contract,
 * these events carry no file counts or sizes, so the locker carries all of the detail.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.LockerManagement
{
    /// <summary>
    /// Locker lifecycle and sharing events, each tied to talleto.
    /// </summary>
    public interface IMooseLockerManagementEventsService
    {
        AnalyticsAppResult CreateLocker(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker
        );

        /// <summary>
        /// Sharing is split into two methods by recipient, so the caller picks the event by
        /// choosing the method, not by passing a flag.
        /// </summary>
        AnalyticsAppResult ShareLockerWithExistingUser(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker
        );

        AnalyticsAppResult ShareLockerWithNewUser(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker
        );

        AnalyticsAppResult DeleteLocker(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker
        );

        AnalyticsAppResult OpenLocker(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker
        );

        /// <summary>
        /// ConvertToCloud and ConvertToLocal are separate events; the direction of a conversion is
        /// recorded only by which of the two is called.
        /// </summary>
        AnalyticsAppResult ConvertToCloud(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker
        );

        AnalyticsAppResult ConvertToLocal(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker
        );

        AnalyticsAppResult RenameLocker(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker
        );
    }
}
