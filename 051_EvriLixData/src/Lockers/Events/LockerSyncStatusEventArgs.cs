using System;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Data.Lockers.Events
{
    /// <summary>
    /// A locker whose sync status changed, with the status and progress it had before, and the
    /// files that failed to sync and the error of the run, if any.
    /// </summary>
    public class LockerSyncStatusEventArgs : EventArgs
    {
        public Locker Locker { get; }
        public LockerStatus OldStatus { get; }
        public double OldProgress { get; }
        public SimplifiedNLCloudFile[] SyncErrorFiles { get; }
        public SyncErrorCode? ErrorCode { get; }

        public LockerSyncStatusEventArgs(Locker locker, LockerStatus oldStatus, double oldProgress, SimplifiedNLCloudFile[] syncErrorFiles, SyncErrorCode? errorCode)
        {
            Locker = locker;
            OldStatus = oldStatus;
            OldProgress = oldProgress;
            SyncErrorFiles = syncErrorFiles;
            ErrorCode = errorCode;
        }
    }
}
