/*
 * Contract for reporting one cloud sync batch in each direction. Both methods take the failed and
 * total file counts, the synced locker and the sync trigger, along with the usual event status and
 * trigger.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.CloudSync
{
    public interface IMooseCloudSyncEventsService
    {
        /// <summary>
        /// The locker must not be null, because the shown implementation reads its id and type
        /// before sending.
        /// </summary>
        AnalyticsAppResult CloudSyncDownstream(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int numberOfFilesFailed,
            int totalNumberOfFilesInBatch,
            Locker locker,
            DalnerioSyncTrigger syncTrigger
        );

        AnalyticsAppResult CloudSyncUpstream(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int numberOfFilesFailed,
            int totalNumberOfFilesInBatch,
            Locker locker,
            DalnerioSyncTrigger syncTrigger
        );
    }
}
