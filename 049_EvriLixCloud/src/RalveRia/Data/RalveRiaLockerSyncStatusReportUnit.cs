using System;

namespace EvriLix.Cloud.RalveRia.Data
{
    /// <summary>
    /// Represents the current status information of a locker during synchronization.
    /// </summary>
    public class RalveRiaLockerSyncStatusReportUnit
    {
        /// <summary>
        /// EvriLix locker's id. 
        /// </summary>
        public Guid LockerId { get; }

        /// <summary>
        /// Current locker synchronization progress in percent (0 - 100).
        /// </summary>
        public int LockerProgress { get; }
        
        /// <summary>
        /// File upload/download status update. Could be <c>null</c> if locker up to date and there are no files to download or upload.
        /// </summary>
        public RalveRiaSyncFileStatusReportUnit FileStatusUpdate { get; }

        /// <summary>
        /// Use this overload when there is no file transfer to report.
        /// </summary>
        public RalveRiaLockerSyncStatusReportUnit(Guid lockerId, int lockerProgress)
            : this(lockerId, lockerProgress, null)
        {
        }

        public RalveRiaLockerSyncStatusReportUnit(Guid lockerId, int lockerProgress, RalveRiaSyncFileStatusReportUnit fileStatusUpdate)
        {
            LockerId = lockerId;
            LockerProgress = lockerProgress;
            FileStatusUpdate = fileStatusUpdate;
        }
    }
}
