/*
 * Records locker lifecycle events for service-quality analytics. Every public method takes an
 * event status, a trigger and a Locker, reads the same eight values from them and passes those,
 * with a native send function, to the base class's eight-argument SendAnalytics. The base class
 * skips the native call when stats sharing is off. The methods differ only in which native
 * function they name, so a change to the shared argument list has to be made in all eight of them.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.LockerManagement;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Contracts;
using EvriLix.Data.Lockers;

namespace EvriLix.Analytics.Services.MooseAnalytics.ServiceQuality.LockerManagement
{
    public class MooseLockerManagementEventsService : MooseEventsService, IMooseLockerManagementEventsService
    {
        public MooseLockerManagementEventsService(IUserSettingsManager userSettingsManager) : base(userSettingsManager)
        {
        }

        /// <summary>
        /// Argument order is positional: crypto version, the constant -1, status, trigger,
        /// IsOwner(), IsShared, the id as a string, then the sync type derived from the locker
        /// type. IsOwner() and IsShared are both bool, so swapping them compiles but sends each
        /// value in the other's place.
        /// </summary>
        public AnalyticsAppResult CreateLocker(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker)
        {
            // All locker properties are read before SendAnalytics checks the share setting, so a
            // null locker throws a NullReferenceException here even when sharing is disabled.
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_create,
                locker.CloudCryptoVersion,
                -1,
                eventStatus,
                eventTrigger,
                locker.IsOwner(),
                locker.IsShared,
                locker.LockerId.ToString(),
                locker.Type.GetLockerSyncType(),
                LogSendingAnalyticsFailure);
        }

        public AnalyticsAppResult ShareLockerWithExistingUser(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker)
        {
            // Example: for a locker that the current user owns and has not shared, the fifth and
            // sixth values sent are true and false. IsOwner() and GetLockerSyncType() are
            // evaluated afresh on each call.
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_shareWithExistingUser,
                locker.CloudCryptoVersion,
                -1,
                eventStatus,
                eventTrigger,
                locker.IsOwner(),
                locker.IsShared,
                locker.LockerId.ToString(),
                locker.Type.GetLockerSyncType(),
                LogSendingAnalyticsFailure);
        }

        /// <summary>
        /// Takes the same arguments as the existing-user method; only the native function differs,
        /// so the distinction between the two share paths lies in the analytics library, not in
        /// this code.
        /// </summary>
        public AnalyticsAppResult ShareLockerWithNewUser(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_shareWithNewUser,
                locker.CloudCryptoVersion,
                -1,
                eventStatus,
                eventTrigger,
                locker.IsOwner(),
                locker.IsShared,
                locker.LockerId.ToString(),
                locker.Type.GetLockerSyncType(),
                LogSendingAnalyticsFailure);
        }

        /// <summary>
        /// Like the other methods, this needs a non-null Locker; the id is sent as
        /// LockerId.ToString(), so the event carries it as text.
        /// </summary>
        public AnalyticsAppResult DeleteLocker(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_delete,
                locker.CloudCryptoVersion,
                -1,
                eventStatus,
                eventTrigger,
                locker.IsOwner(),
                locker.IsShared,
                locker.LockerId.ToString(),
                locker.Type.GetLockerSyncType(),
                LogSendingAnalyticsFailure);
        }

        public AnalyticsAppResult OpenLocker(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_open,
                locker.CloudCryptoVersion,
                -1,
                eventStatus,
                eventTrigger,
                locker.IsOwner(),
                locker.IsShared,
                locker.LockerId.ToString(),
                locker.Type.GetLockerSyncType(),
                LogSendingAnalyticsFailure);
        }

        /// <summary>
        /// CloudCryptoVersion is read at call time, so whether the caller logs the conversion
        /// before or after changing the locker decides which version the event carries.
        /// </summary>
        public AnalyticsAppResult ConvertToCloud(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_convertToCloud,
                locker.CloudCryptoVersion,
                -1,
                eventStatus,
                eventTrigger,
                locker.IsOwner(),
                locker.IsShared,
                locker.LockerId.ToString(),
                locker.Type.GetLockerSyncType(),
                LogSendingAnalyticsFailure);
        }

        /// <summary>
        /// The same applies here: the IsShared and sync type values reflect the locker as it stands
        /// at the moment this method is called.
        /// </summary>
        public AnalyticsAppResult ConvertToLocal(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_convertToLocal,
                locker.CloudCryptoVersion,
                -1,
                eventStatus,
                eventTrigger,
                locker.IsOwner(),
                locker.IsShared,
                locker.LockerId.ToString(),
                locker.Type.GetLockerSyncType(),
                LogSendingAnalyticsFailure);
        }

        /// <summary>
        /// The eight-argument list has no slot for a name, so a rename event records only the same
        /// locker fields as the other events.
        /// </summary>
        public AnalyticsAppResult RenameLocker(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            Locker locker)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_rename,
                locker.CloudCryptoVersion,
                -1,
                eventStatus,
                eventTrigger,
                locker.IsOwner(),
                locker.IsShared,
                locker.LockerId.ToString(),
                locker.Type.GetLockerSyncType(),
                LogSendingAnalyticsFailure);
        }
    }
}
