/*
 * Maps locker states to file states and folds a set of child file states into one folder state by
 * counting each value and testing the counts in a fixed priority.
 */
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;

namespace EvriLix.FileIndex.Internal.Helpers {
    internal class StatusHelper {

        private const int ZERO_STATUS_COUNT = 0;

        public static FileStatus MapLockerStatus(LockerStatus status) {
            switch (status) {
                case LockerStatus.Error:
                    return FileStatus.Error;
                case LockerStatus.Synced:
                    return FileStatus.Synced;
                default:
                    return FileStatus.Pending;
            }
        }

        /// <summary>
        /// Priority is Failed (reported as Error), then Uploading, Updated, New and Pending; for
        /// example, [Synced, New, Failed] gives Error and [Synced, New] gives New.
        /// </summary>
        public static FileStatus GetAggregatedStatus(FileStatus[] statuses) {
            var syncDictionary = GetSyncDictionary(statuses);

            if (syncDictionary[FileStatus.Failed] > ZERO_STATUS_COUNT) {
                return FileStatus.Error;
            }

            if (syncDictionary[FileStatus.Uploading] > ZERO_STATUS_COUNT) {
                return FileStatus.Uploading;
            }

            if (syncDictionary[FileStatus.Updated] > ZERO_STATUS_COUNT) {
                return FileStatus.Updated;
            }

            if (syncDictionary[FileStatus.New] > ZERO_STATUS_COUNT) {
                return FileStatus.New;
            }

            if (syncDictionary[FileStatus.Pending] > ZERO_STATUS_COUNT) {
                return FileStatus.Pending;
            }

            // This is reached only when none of those five appear; with no Synced and no Error,
            // for example all Local or an empty array, the result is Local.
            if (syncDictionary[FileStatus.Synced] == ZERO_STATUS_COUNT && syncDictionary[FileStatus.Error] == ZERO_STATUS_COUNT) {
                return FileStatus.Local;
            }

            // Anything not wholly Synced yields Error, so [Synced, Error] gives Error while
            // [Synced, Synced] gives Synced.
            return syncDictionary[FileStatus.Synced] != statuses.Length
                ? FileStatus.Error
                : FileStatus.Synced;
        }

        private static Dictionary<FileStatus, int> GetSyncDictionary(FileStatus[] fileStatus) {
            // Seeding every enum value with zero lets the lookups above index any status without a
            // missing-key check.
            var syncDictionary = EnumExtensions
                .GetValues<FileStatus>()
                .ToDictionary(s => s, s => default(int));

            foreach (var fs in fileStatus) {
                syncDictionary[fs]++;
            }

            return syncDictionary;
        }
    }
}
