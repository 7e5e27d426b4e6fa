/*
 * Maps a sync result to one locker status by checking the listed files against rules in a fixed
 * order. A failed result gives Error, and files that are all Encrypted give HyperSynced. Files
 * that are all in a settled sync state give Synced or Mixed, any file being pushed gives
 * Uploading, and anything else gives Error. The obsolete static variant reads Status and
 * StatusCode. The instance variant also accepts Offloaded as settled and treats any
 * TenDayEncrypted file as Mixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Cloud.Helpers.Abstract;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Helpers
{
    /// <summary>
    /// Works out talleto-wide status from a sync result; only items of type File are counted,
    /// folders never affect it.
    /// </summary>
    public class StatusConvertHelper : IStatusConvertHelper
    {

        [Obsolete("To be removed with further ralveria refactoring")]
        public static LockerStatus GetLockerStatus(ICloudSyncResult status)
        {

            if (!status.Success)
            {
                return LockerStatus.Error;
            }

            var files = status.Files.Where(s => s.Type == CloudItemType.File).ToList();

            // fastest
            if (files.Count != 0 && files.All(f => f.Status == FileStatus.Encrypted))
            {
                return LockerStatus.HyperSynced;
            }

            // normal synced
            if (files.Count == 0 || files.All(s => s.StatusCode == SyncStatus.Operational))
            {
                if (files.Any(f => f.Status == FileStatus.Encrypted))
                {
                    if (files.Any(f => f.Status != FileStatus.Encrypted))
                    {
                        return LockerStatus.Mixed;
                    }
                }

                return LockerStatus.Synced;
            }

            // slower
            if (files.Count == 0 || files.Any(s => s.StatusCode == SyncStatus.Pushing))
            {
                return LockerStatus.Uploading;
            }

            return LockerStatus.Error;
        }

        public LockerStatus GetLockerStatus(RalveRiaCloudContentsResult status)
        {

            if (!status.Success)
            {
                return LockerStatus.Error;
            }

            var files = status.Files.Where(s => s.Type == CloudItemType.File).ToList();

            // fastest
            if (files.Count != 0 && files.All(f => f.FileStatus == FileStatus.Encrypted))
            {
                return LockerStatus.HyperSynced;
            }

            // normal synced
            if (files.Count == 0 || files.All(s => s.SyncStatus == SyncStatus.Operational || s.SyncStatus == SyncStatus.Offloaded))
            {
                if (IsMixed(files))
                {
                    return LockerStatus.Mixed;
                }

                return LockerStatus.Synced;
            }

            // slower
            if (files.Count == 0 || files.Any(s => s.SyncStatus == SyncStatus.Pushing))
            {
                return LockerStatus.Uploading;
            }

            return LockerStatus.Error;
        }

        private static bool IsMixed(List<RalveRiaFileInfo> files)
        {
            // A single TenDayEncrypted file makes the set mixed on its own. Otherwise the set
            // needs both an Encrypted file and a file in some other state.
            if (files.Any(x => x.FileStatus == FileStatus.TenDayEncrypted))
            {
                return true;
            }

            if (files.Any(f => f.FileStatus == FileStatus.Encrypted))
            {
                if (files.Any(f => f.FileStatus != FileStatus.Encrypted))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
