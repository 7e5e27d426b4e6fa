/*
 * Reduces an array of per-file statuses to one status by counting each value and returning the
 * first match in a fixed priority order.
 */
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;

namespace EvriLix.Cloud.Helpers
{
    public class SyncStatusHelper
    {
        private const int ZERO_STATUS_COUNT = 0;

        public static Dictionary<FileStatus, int> GetSyncDictionary(FileStatus[] fileStatus)
        {
            // Each value from EnumExtensions.GetValues starts with a zero count, so the increments
            // and lookups below can index it even when it is absent from the input. Repeated
            // statuses are counted each time.
            var result = EnumExtensions.GetValues<FileStatus>().ToDictionary(s => s, s => ZERO_STATUS_COUNT);

            foreach (var status in fileStatus)
            {
                result[status]++;
            }

            return result;
        }

        public static FileStatus GetAggregatedStatus(FileStatus[] statuses)
        {
            var statusesDictionary = GetSyncDictionary(statuses);

            // TenDayEncrypted outranks every other status, errors included.
            if (statusesDictionary[FileStatus.TenDayEncrypted] > 0)
            {
                return FileStatus.TenDayEncrypted;
            }

            //some of the file are in error status
            if (statusesDictionary[FileStatus.ErrorDownload] > 0)
            {
                return FileStatus.ErrorDownload;
            }

            //some of the files are uploading
            if (statusesDictionary[FileStatus.Uploaded] > 0)
            {
                return FileStatus.Uploaded;
            }

            //some of the files are downloading
            if (statusesDictionary[FileStatus.Online] > 0)
            {
                return FileStatus.Online;
            }

            //some of the files are pending
            if (statusesDictionary[FileStatus.Locked] > 0)
            {
                return FileStatus.Locked;
            }

            // Reached only when none of the statuses above are present, and an empty array ends
            // here as Unlocked.
            if (statusesDictionary[FileStatus.Encrypted] == 0)
            {
                return FileStatus.Unlocked;
            }

            if (statusesDictionary[FileStatus.Encrypted] == statuses.Length)
            {
                return FileStatus.Encrypted;
            }

            // Example: [Encrypted, Unlocked] has one Encrypted out of two, so it is neither
            // Unlocked nor Encrypted and falls through to ErrorLocalSync.
            return FileStatus.ErrorLocalSync;
        }
    }
}
