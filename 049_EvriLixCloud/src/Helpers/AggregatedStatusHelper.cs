/*
 * Reduces the sync statuses of the cloud lockers in an array to one status plus a localized
 * sub-status. GetSyncDictionary counts the cloud lockers under each status, and
 * GetAggregatedSyncStatus then checks those counts in a fixed order: offline, then sync error with
 * nothing syncing, then syncing or scheduled, then all settled. A null array throws from the Where
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;

namespace EvriLix.Cloud.Helpers
{
    public static class AggregatedStatusHelper
    {
        public static (LockerStatus Status, string SubStatus) GetAggregatedSyncStatus(Locker[] lockers)
        {
            var syncDictionary = GetSyncDictionary(lockers, out var cloudLockerCount);
            // Offline wins over everything, even when only talleto is offline.
            if (syncDictionary[LockerStatus.Offline] > 0)
            {
                return (LockerStatus.Offline, Strings.NotConnectedToInternet);
            }

            // A sync error shows only while no locker is actively syncing; one SyncError plus one
            // Syncing locker gives Syncing.
            if (syncDictionary[LockerStatus.SyncError] > 0 && syncDictionary[LockerStatus.Syncing] == 0)
            {
                return (LockerStatus.SyncError, Strings.SyncIssuesText);
            }

            if (syncDictionary[LockerStatus.Syncing] > 0 || syncDictionary[LockerStatus.Scheduled] > 0)
            {
                var subStatus = Strings.Syncing;
                // Scheduled lockers with none Syncing give the CheckingFiles sub-status instead of
                // Syncing.
                if (syncDictionary[LockerStatus.Syncing] == 0)
                {
                    subStatus = Strings.CheckingFiles;
                }
                return (LockerStatus.Syncing, subStatus);
            }

            var sum = syncDictionary[LockerStatus.Synced] + syncDictionary[LockerStatus.LastSynced] +
                      syncDictionary[LockerStatus.ReadOnly];
            // Every cloud locker must be Synced, LastSynced or ReadOnly. For example, three cloud
            // lockers with two Synced and one NoStatus give a sum of 2, so NoStatus is returned.
            // An array with no cloud lockers gives 0 == 0, so it reports Synced.
            if (cloudLockerCount == sum)
            {
                return (LockerStatus.Synced, Strings.UpToDate);
            }

            return (LockerStatus.NoStatus, string.Empty);
        }
        
        private static Dictionary<LockerStatus, int> GetSyncDictionary(Locker[] lockers, out int cloudLockerCount)
        {
            // Null entries and non-cloud lockers are skipped; every enum value gets a key (an alias
            // shares its value's), so the lookups above never miss.
            var cloudLockers = lockers.Where(r => r != null && r.IsCloudLocker())
                .ToArray();
            
            cloudLockerCount = cloudLockers.Length;
            // Each status is counted in its own pass over the cloud lockers. Distinct keeps
            // ToDictionary from failing on a duplicate key.
            return EnumExtensions.GetValues<LockerStatus>().Distinct()
                .ToDictionary(s => s, s => cloudLockers.Count(cr => cr.SyncStatus == s));
        }
    }
}
