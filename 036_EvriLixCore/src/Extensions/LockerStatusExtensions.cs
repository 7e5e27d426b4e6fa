using EvriLix.Data.Enums;

namespace EvriLix.Core.Extensions
{
    /// <summary>
    /// What a locker's sync status means for its sync settings, as the side bar's sync-settings
    /// entries and the locker info panel read it.
    /// </summary>
    public static class LockerStatusExtensions
    {
        /// <summary>
        /// A sync is running or queued, so the locker's sync settings can't change now.
        /// </summary>
        public static bool IsSyncing(this LockerStatus status) =>
            status == LockerStatus.Syncing
            || status == LockerStatus.WaitingForSync
            || status == LockerStatus.Pending
            || status == LockerStatus.Scheduled;

        /// <summary>
        /// The locker's files are kept in the cloud only.
        /// </summary>
        public static bool IsOffloaded(this LockerStatus status) => status == LockerStatus.Offloaded;

        /// <summary>
        /// The locker's files are kept both locally and in the cloud, and are in sync.
        /// </summary>
        public static bool IsLocalSynced(this LockerStatus status) =>
            status == LockerStatus.Synced || status == LockerStatus.UpToDate;

        /// <summary>
        /// The file status that the locker info popup tells of: in sync, in the cloud only, or mixed;
        /// any other locker status has none.
        /// </summary>
        public static FileStatus ToFileStatus(this LockerStatus status) =>
            status switch
            {
                LockerStatus.Synced or LockerStatus.UpToDate => FileStatus.Synced,
                LockerStatus.Offloaded => FileStatus.CloudOnly,
                LockerStatus.Mixed => FileStatus.Mixed,
                _ => FileStatus.None
            };
    }
}
