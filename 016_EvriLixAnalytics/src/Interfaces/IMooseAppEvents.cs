/*
 * Declares six analytics entry points that report an event and return an AnalyticsAppResult. Each
 * takes an event kind or a set of counters, along with enum-typed status, trigger or detail
 * values. The static MooseAppEvents class has methods with the same names and parameter lists, but
 * a static class cannot implement an interface.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Core.Analytics.Moose.Enums;

namespace EvriLix.Analytics.Interfaces
{
    public interface IMooseAppEvents
    {
        AnalyticsAppResult FireGenericEvent(MooseGenericEventType type,
            DalnerioEventStatus status,
            DalnerioEventTrigger trigger);

        AnalyticsAppResult FireFileEvent(MooseFileEventType type,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            int fileSize,
            DalnerioFileType fileType);

        AnalyticsAppResult FireNotificationEvent(MooseNotificationEventType type,
            DalnerioNotificationCategory itemCategory,
            string itemName,
            DalnerioNotificationType itemType,
            string itemValue);

        /// <summary>
        /// Sync events carry per-batch file counts. In the static counterpart, a null or blank
        /// byType yields Unknown without sending.
        /// </summary>
        AnalyticsAppResult FireSyncEvent(MooseSyncEventType type,
            int byExitCode,
            string byType,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int failedByType,
            int numberOfFilesFailed,
            int numberOfFilesSuccess,
            int successByType,
            int totalNumberOfFilesInBatch);

        AnalyticsAppResult FireUIElementEvent(MooseUIElementEventType type,
            string formReference,
            string itemName,
            DalnerioUserInterfaceItemType itemType,
            string itemValue);

        /// <summary>
        /// Takes no event-kind selector. It carries one reconcile's instruction counts and the
        /// total differences found.
        /// </summary>
        AnalyticsAppResult CloudReconcile(int countInstructionCreate,
            int countInstructionDelete,
            int countInstructionNull,
            int countInstructionRename,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int totalDiffFound);
    }
}
