/*
 * Declares the contract for sending analytics events about file actions and imports, locker sync
 * results, locker versions, ignored sync files, view mode and shared-locker counts. It also has
 * two helpers. One turns a file extension into a category string. The other returns file entries
 * with sizes looked up in a cache. Every event method returns void, so callers get no result back
 * from firing an event.
 */
using System.Collections.Generic;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
// ReSharper disable CommentTypo
// ReSharper disable ConvertToAutoProperty

namespace EvriLix.Analytics.Interfaces
{
    public interface IGoogleAnalyticsService
    {
        void FileActionEvent(IEnumerable<AnalyticsFile> files, AnalyticsCategory analyticsCategory, FileActionType fileActionType, bool isIntent = false);

        /// <summary>
        /// keyPrefix defaults to an empty string, as does the matching parameter of
        /// GetSizesFromCache.
        /// </summary>
        void FileImportEvent(IEnumerable<AnalyticsFile> files, FileActionType fileActionType, bool isCloudLocker, bool isIntent = false, string keyPrefix = "");

        void FireLockerSyncError(NLCloudSyncResult result);

        void FireLockerSyncSuccess(NLCloudSyncResult result);

        void FireLockerVersionEvents(Dictionary<string, int> lockerVersions);

        void FireSyncErrors(List<SimplifiedNLCloudFile> files);

        void FireSyncIgnoreFileEvents(IEnumerable<AnalyticsFile> files);

        void FireViewModeAnalytics(bool cloudLocker, ViewEnum viewMode);
        
        void FireSharedLockersCount(int count);

        string GetFileCategory(string extension);

        IEnumerable<AnalyticsFile> GetSizesFromCache(IEnumerable<AnalyticsFile> files, string keyPrefix = "");
    }
}
