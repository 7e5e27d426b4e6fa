/*
 * Lists the sync event kinds, each tagged with a Priority value from 0 to 3 except SyncLockers at
 * 99; four kinds also name a handler class through ClassType.
 */
using EvriLix.Cloud.Attributes;
using EvriLix.Cloud.Handlers;
using EvriLix.Data.Attributes;

namespace EvriLix.Cloud.Enum
{
    public enum EventEnum
    {
        /// <summary>
        /// Members are declared in non-decreasing Priority order, so their implicit enum values and
        /// their priorities rise together.
        /// </summary>
        [Priority(Priority = 0)]
        InitialStatus,
        [Priority(Priority = 1)]
        Create,
        [Priority(Priority = 1)]
        Delete,
        [Priority(Priority = 1)]
        [ClassType(typeof(LockerDeleteHandler))]
        DeleteLocker,
        [Priority(Priority = 1)]
        Rename,
        [Priority(Priority = 2)]
        Convert,
        [Priority(Priority = 2)]
        [ClassType(typeof(DownloadLockerHandler))]
        MakeLocal,
        [Priority(Priority = 2)]
        [ClassType(typeof(LockerVersionMigrationHandler))]
        MigrateLegacyLocker,
        [Priority(Priority = 2)]
        Offload,
        [Priority(Priority = 3)]
        ForceDownload,
        [Priority(Priority = 3)]
        Sync,
        [Priority(Priority = 99)]
        [ClassType(typeof(ReconcileHandler))]
        SyncLockers
    }
}
