/*
 * Declares reconciliation of a locker cache manager with either IndexFiles listed under a relative
 * path or aggregated file changes, each returning LockerFileChanges. The aggregated form also
 * needs the mount path and a default status.
 */
using EvriLix.Data.FileIndex;
using EvriLix.Data.Enums;

namespace EvriLix.FileIndex.Abstract.Internal
{
    interface ILockerContentReconciler
    {
        LockerFileChanges ReconcileIndexFilesWithCache(
            ILockerFileCacheManager cacheManager,
            IndexFile[] files,
            string relativePath);

        LockerFileChanges ReconcileAggregatedFileChangesWithCache(
            ILockerFileCacheManager cacheManager,
            string mountedPath,
            AggregatedFileChanges aggregatedFileChanges,
            FileStatus defaultStatus);
    }
}
