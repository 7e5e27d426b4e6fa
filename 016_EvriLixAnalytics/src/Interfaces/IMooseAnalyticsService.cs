/*
 * Declares the contract for firing events through the Moose analytics library: sync, generic,
 * file, notification, user-interface element and cloud-reconcile events. Each call except
 * FireMooseSyncEvents returns an AnalyticsAppResult. FireMooseSyncEvents takes a batch of files
 * and returns nothing.
 */
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.LibMoose;

namespace EvriLix.Analytics.Interfaces
{
	public interface IMooseAnalyticsService
	{
	    #region Fire Events
	    
        void FireMooseSyncEvents(SimplifiedNLCloudFile[] files);

        AnalyticsAppResult FireGenericEvent(MooseGenericEventType type, DalnerioEventStatus status, DalnerioEventTrigger trigger);

        AnalyticsAppResult FireFileEvent(MooseFileEventType type, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, int fileSize, DalnerioFileType fileType);

        AnalyticsAppResult FireNotificationEvent(MooseNotificationEventType type, DalnerioNotificationCategory itemCategory, string itemName, DalnerioNotificationType itemType, string itemValue);

        /// <summary>
        /// Outcome counts are passed as separate ints, by type and overall, alongside the batch
        /// total. The signature does not tie them together, so callers keep them consistent.
        /// </summary>
        AnalyticsAppResult FireSyncEvent(
            MooseSyncEventType type,
            int byExitCode,
            string byType,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int failedByType,
            int numberOfFilesFailed,
            int numberOfFilesSuccess,
            int successByType,
            int totalNumberOfFilesInBatch);

        AnalyticsAppResult FireUIElementEvent(
            MooseUIElementEventType type,
            string formReference,
            string itemName,
            DalnerioUserInterfaceItemType itemType,
            string itemValue);

        /// <summary>
        /// Takes one count per reconcile instruction kind (create, delete, null, rename) plus the
        /// total number of differences found.
        /// </summary>
        AnalyticsAppResult CloudReconcile(
            int countInstructionCreate,
            int countInstructionDelete,
            int countInstructionNull,
            int countInstructionRename,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int totalDiffFound);

        #endregion
    }
}
