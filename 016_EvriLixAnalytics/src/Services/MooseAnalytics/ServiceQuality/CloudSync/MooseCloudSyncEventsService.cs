/*
 * Reports cloud sync batch outcomes by passing each call to the inherited SendAnalytics helper
 * with a send function imported statically from moosedalneriocsharp. Both methods send the same
 * sequence: -1, status, trigger, the locker id as a string, the failed count, the sync trigger,
 * the locker's sync type from MooseHelper, the total count and the failure-logging callback. Only
 * the send function differs between them.
 */
using System;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.CloudSync;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Contracts;
using EvriLix.Data.Lockers;
using static moosedalneriocsharp;

namespace EvriLix.Analytics.Services.MooseAnalytics.ServiceQuality.CloudSync
{
    /// <summary>
    /// Sends cloud sync batch results in either direction for talleto.
    /// </summary>
    public class MooseCloudSyncEventsService : MooseEventsService, IMooseCloudSyncEventsService
    {
        public MooseCloudSyncEventsService(IUserSettingsManager userSettingsManager)
            : base(userSettingsManager)
        {
        }

        public AnalyticsAppResult CloudSyncDownstream(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int numberOfFilesFailed,
            int totalNumberOfFilesInBatch,
            Locker locker,
            DalnerioSyncTrigger syncTrigger
        )
        {
            // The locker must not be null, because its LockerId and Type are read before
            // SendAnalytics is called.
            return SendAnalytics(
                dalnerio_send_serviceQuality_cloudSync_syncDownstream,
                -1,
                eventStatus,
                eventTrigger,
                locker.LockerId.ToString(),
                numberOfFilesFailed,
                syncTrigger,
                MooseHelper.GetLockerSyncType(locker.Type),
                totalNumberOfFilesInBatch,
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult CloudSyncUpstream(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int numberOfFilesFailed,
            int totalNumberOfFilesInBatch,
            Locker locker,
            DalnerioSyncTrigger syncTrigger
        )
        {
            // Upstream matches downstream except for the send function. Note that the total count
            // is passed after the sync trigger and sync type, not next to the failed count as in
            // the parameter list.
            return SendAnalytics(
                dalnerio_send_serviceQuality_cloudSync_syncUpstream,
                -1,
                eventStatus,
                eventTrigger,
                locker.LockerId.ToString(),
                numberOfFilesFailed,
                syncTrigger,
                MooseHelper.GetLockerSyncType(locker.Type),
                totalNumberOfFilesInBatch,
                LogSendingAnalyticsFailure
            );
        }
    }
}
