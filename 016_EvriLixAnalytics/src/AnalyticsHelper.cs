/*
 * Turns file and sync activity into analytics events. File imports use two phases. A call with
 * isIntent stores each file in a shared concurrent dictionary under a prefixed random key. A later
 * non-intent call looks up the stored entries by path, schedules their removal and reports those
 * stored copies instead of the passed ones. Files are grouped by extension category from global
 * settings, and the groups go to AnalyticsTriggers on a background task and to MooseAppEvents. The
 * other methods tally sync results by error code, direction or sync-ignore pattern and fire one
 * event per tally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Cache;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Analytics
{
    public static class AnalyticsHelper
    {
        private static readonly IMelranexLogger Logger = MelranexLoggerInitializer.GetInstance();

        /// <summary>
        /// Shared by all callers. Keys are keyPrefix plus a new Guid, so the same path can be
        /// stored several times. An entry stays until a non-intent lookup for its path schedules
        /// its removal.
        /// </summary>
        private static ConcurrentDictionary<string, AnalyticsFile> fileSizes = new ConcurrentDictionary<string, AnalyticsFile>();

        public static void FileImportEvent(IEnumerable<AnalyticsFile> files, FileActionType fileActionType, bool isCloudLocker, bool isIntent = false, string keyPrefix = "")
        {
            if (isIntent)
            {
                foreach (var item in files)
                {
                    fileSizes.TryAdd(string.Format("{0}{1}", keyPrefix, Guid.NewGuid()), item);
                }
            }
            else
            {
                // The passed files are replaced by the cached entries with matching paths. Files
                // never recorded as intent drop out, and if nothing matches, FileActionEvent
                // returns early. ToList fixes the result so the lookup is not rerun on each later
                // enumeration.
                files = GetSizesFromCache(files, keyPrefix).ToList();

                // Intent doesn't affect Sync Ignore folder analytics
                if(fileActionType != FileActionType.Delete)
                {
                    FireSyncIgnoreFileEvents(files);
                }
            }

            // The locker kind only chooses the AnalyticsTriggers category. It is not passed to the
            // Moose events.
            var category = isCloudLocker ? AnalyticsCategory.CloudLocker : AnalyticsCategory.LocalLocker;
            FileActionEvent(files, category, fileActionType, isIntent);
        }

        public static IEnumerable<AnalyticsFile> GetSizesFromCache(IEnumerable<AnalyticsFile> files, string keyPrefix = "")
        {
            // The prefix may match anywhere in the key, and an empty prefix matches every key.
            // Every cache entry is compared with every file, ignoring path case. Example: cache
            // "A1…"→C:\x.txt and "B2…"→c:\X.TXT, prefix "A", file C:\X.txt returns only the first
            // entry.
            var keyValuePairs = fileSizes.Where(fs => files.Any(f => fs.Key.Contains(keyPrefix) && f.Path.EqualsIgnoringCase(fs.Value.Path))).ToList();
            // The pairs are already materialized, so the returned values do not depend on when the
            // background removal runs.
            TaskRunner.Run(RemoveFiles, keyValuePairs);

            return keyValuePairs.Select(item => item.Value);
        }

        private static void RemoveFiles(List<KeyValuePair<string, AnalyticsFile>> list)
        {
            foreach (var item in list)
            {
                AnalyticsFile dummy;
                // TryRemove ignores keys already removed, for example by an overlapping call with
                // the same files.
                fileSizes.TryRemove(item.Key, out dummy);
            }
        }

        public static void FileActionEvent(IEnumerable<AnalyticsFile> files, AnalyticsCategory analyticsCategory, FileActionType fileActionType, bool isIntent = false)
        {
            // Exceptions from grouping or from the Moose events are swallowed here. HandleEvent
            // runs on its own task outside this guard.
            try
            {
                if (!files.Any())
                {
                    return;
                }

                // SplitByCategory is a lazy iterator. The background task and the loop below each
                // enumerate it separately, and each enumeration re-reads settings and regroups the
                // files.
                var analyticsData = SplitByCategory(files);
                TaskRunner.Run(HandleEvent, analyticsData, analyticsCategory, fileActionType, isIntent);

                foreach (var data in analyticsData)
                {
                    // One Moose event is fired per category group. Intent calls report Unknown
                    // status and others report Success. Count and byte size are cast to int.
                    MooseAppEvents.FireFileEvent(MooseFileEventType.FileAdded, isIntent ? DalnerioEventStatus.Unknown : DalnerioEventStatus.Success, DalnerioEventTrigger.Unknown, (int)data.Count, (int)data.Size, data.DalnerioFileType);
                }
            }
            catch (Exception)
            {

            }
        }

        public static void FireLockerVersionEvents(Dictionary<string, int> lockerVersions)
        {
            foreach (var keyValue in lockerVersions)
            {
                // One event per dictionary entry: the key is the label and the int value is cast
                // to ulong as the event value.
                AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudLocker, AnalyticsAction.LockerVersion, keyValue.Key, (ulong)keyValue.Value);
            }
        }

        public static void FireSharedLockersCount(int count)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.MyAccount, AnalyticsAction.SharedLockersCount, string.Empty, (ulong)count);
        }

        /// <summary>
        /// A file joins every category whose list contains its extension. Example:
        /// {"image":["jpg","png"],"doc":["pdf"]} with a.JPG(10), b.pdf(5), c.zip(2) yields image(10
        /// bytes,1), doc(5,1), other(2,1).
        /// </summary>
        public static IEnumerable<AnalyticsFileData> SplitByCategory(IEnumerable<AnalyticsFile> files)
        {
            var itemsList = files.ToList();
            var extensionCategories = SettingsManager.GlobalSettings.ExtensionCategories.Value;

            // With no category settings, all files form one "other" group, even an empty one with
            // size and count 0.
            if (extensionCategories == null)
            {
                yield return new AnalyticsFileData("other", GetFileSizeInBytes(itemsList), itemsList.Count);
                yield break;
            }

            foreach (var category in extensionCategories)
            {
                // Category entries are stored without the dot, so "." is prepended before the
                // case-insensitive compare with file.Extension.
                var filesInCategory = itemsList.Where(file => category.Value.Any(ext => file.Extension.EqualsIgnoringCase("." + ext))).ToList();
                if (filesInCategory.Count != 0)
                {
                    yield return new AnalyticsFileData(category.Key, GetFileSizeInBytes(filesInCategory), filesInCategory.Count);
                }
            }

            var filesNoCategory = GetFilesWithNoCategory(itemsList);

            // The "other" group is yielded only when at least one file matched no category.
            if (filesNoCategory.Count > 0)
            {
                yield return filesNoCategory;
            }
        }

        public static AnalyticsFileData GetFilesWithNoCategory(IEnumerable<AnalyticsFile> files)
        {
            var extensionCategories = SettingsManager.GlobalSettings.ExtensionCategories.Value;
            // Requires ExtensionCategories to be non-null. SplitByCategory calls this only after
            // its null check.
            var allExtensions = extensionCategories.Values.SelectMany(c => c);
            // All() is true on an empty sequence, so with no configured extensions every file
            // lands in "other".
            var filesNoCategory = files.Where(file => allExtensions.All(ext => !file.Extension.EqualsIgnoringCase("." + ext))).ToList();

            return new AnalyticsFileData("other", GetFileSizeInBytes(filesNoCategory), filesNoCategory.Count);

        }

        public static ulong GetFileSizeInBytes(IEnumerable<AnalyticsFile> files)
        {
            // Sizes are summed in their own type, then cast to ulong. An empty input gives 0.
            return (ulong)files.Sum(item => item.Size);
        }

        private static void HandleEvent(IEnumerable<AnalyticsFileData> data, AnalyticsCategory analyticsCategory, FileActionType fileActionType, bool isIntent)
        {
            AnalyticsCustomDim parameter;
            // Each action type reports under its own custom dimension. Delete goes to a separate
            // event without a dimension, and any other action type fires nothing.
            switch (fileActionType)
            {
                case FileActionType.Add:
                    parameter = AnalyticsCustomDim.BundleName;
                    break;
                case FileActionType.Remove:
                    parameter = AnalyticsCustomDim.FileExtension;
                    break;
                case FileActionType.Encrypt:
                    parameter = AnalyticsCustomDim.FileType;
                    break;
                case FileActionType.Delete:
                    DeleteFileEvent(data, analyticsCategory, isIntent);
                    return;
                default:
                    return;
            }

            // The intent flag chooses between the intent and the actual file-size action.
            AnalyticsTriggers.FireEvent(analyticsCategory, isIntent ? AnalyticsAction.ImportFileSizesIntent : AnalyticsAction.ImportFileSizes, parameter, data);
        }

        private static void DeleteFileEvent(IEnumerable<AnalyticsFileData> analyticsData, AnalyticsCategory analyticsCategory, bool isIntent)
        {
            AnalyticsTriggers.FireEvent(analyticsCategory, isIntent ? AnalyticsAction.DeleteFileSizesIntent : AnalyticsAction.DeleteFileSizes, analyticsData);
        }

        public static void FireSyncErrors(List<SimplifiedNLCloudFile> files)
        {
            if (files == null || files.Count == 0)
            {
                return;
            }

            // Counts files per error code, for example codes [5,5,7] fire (5, 2) and (7, 1).
            var dictionary = new Dictionary<ErrorCodesEnum, int>();

            // Iterates over a copy of the list rather than the caller's list itself.
            foreach (var file in files.ToList())
            {
                if (dictionary.ContainsKey(file.Code))
                {
                    dictionary[file.Code]++;
                    continue;
                }
                dictionary.Add(file.Code, 1);
            }

            foreach (var err in dictionary)
            {
                // The label is the numeric value of the error code as text, and the count goes in
                // the last argument.
                AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudLocker, AnalyticsAction.FailedFileSync, ((int)err.Key).ToString(), null, err.Value);
                Logger.Warning($"File Sync Failed. File count: {err.Value} with error code: {err.Key}");
            }
        }

        public static void FireMooseSyncEvents(List<SimplifiedNLCloudFile> files)
        {
            if (files == null || files.Count == 0)
            {
                return;
            }

            // Files with any other direction are left out of both tallies but still count in
            // files.Count, which is sent as the total.
            var uploadFiles = new List<SimplifiedNLCloudFile>();
            var downloadFiles = new List<SimplifiedNLCloudFile>();

            foreach (var item in files)
            {
                if (item.Direction == DirectionEnum.Upload)
                {
                    uploadFiles.Add(item);
                }
                else if (item.Direction == DirectionEnum.Download)
                {
                    downloadFiles.Add(item);
                }
            }

            var dictionaryUpload = new Dictionary<ErrorCodesEnum, int>();
            var dictionaryDownload = new Dictionary<ErrorCodesEnum, int>();

            foreach (var item in uploadFiles.ToList())
            {
                if (dictionaryUpload.ContainsKey(item.Code))
                {
                    dictionaryUpload[item.Code]++;
                }
                else
                {
                    dictionaryUpload.Add(item.Code, 1);
                }
            }
            foreach (var item in downloadFiles.ToList())
            {
                if (dictionaryDownload.ContainsKey(item.Code))
                {
                    dictionaryDownload[item.Code]++;
                }
                else
                {
                    dictionaryDownload.Add(item.Code, 1);
                }
            }

            foreach (var err in dictionaryUpload)
            {
                // Each event carries the count for one error code plus the size of the whole input
                // list.
                MooseAppEvents.FireSyncEvent(MooseSyncEventType.Upload, (int)err.Key, string.Empty, DalnerioEventStatus.Success, DalnerioEventTrigger.App, 0, 0, err.Value, 0, files.Count);
            }
            foreach (var err in dictionaryDownload)
            {
                MooseAppEvents.FireSyncEvent(MooseSyncEventType.Download, (int)err.Key, string.Empty, DalnerioEventStatus.Success, DalnerioEventTrigger.App, 0, 0, err.Value, 0, files.Count);
            }
        }

        public static void FireLockerSyncError(NLCloudSyncResult result)
        {
            // A null result or a missing code reports 0.
            var errorCode = (ulong?)result?.ErrorCode ?? 0;
            // Message precedence is Details.Message, then Error if not blank, then the lowered
            // Empty label.
            var message = result?.Details?.Message ?? (string.IsNullOrWhiteSpace(result?.Error) ? AnalyticsLabel.Empty.ToLowerFirstChar() : result.Error);
            AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudLocker, AnalyticsAction.LockerSyncFailed, message, errorCode);
            Logger.Warning($"Locker sync failed with error code {errorCode}");
        }

        public static void FireLockerSyncSuccess(NLCloudSyncResult result)
        {
            // result and result.Files must be non-null here. A sync with no files fires the
            // success event without speed data.
            if (result.Files.Count == 0)
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudLocker, AnalyticsAction.LockerSyncSuccess, (bool?)null, false);
                return;
            }

            var uploadSpeeds = new List<int>();
            var downloadSpeeds = new List<int>();

            foreach (var file in result.Files)
            {
                // Zero speeds are skipped so they do not pull the averages down.
                if (file.Direction == DirectionEnum.Upload && file.AverageSpeed != 0)
                {
                    uploadSpeeds.Add(file.AverageSpeed);
                }

                if (file.Direction == DirectionEnum.Download && file.AverageSpeed != 0)
                {
                    downloadSpeeds.Add(file.AverageSpeed);
                }
            }

            // Files moved but none reported a speed, so counts and averages are sent as zero.
            if (uploadSpeeds.Count == 0 && downloadSpeeds.Count == 0)
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudLocker, AnalyticsAction.LockerSyncSuccess, 0, (ulong)0, (int?)null, (ulong)0, (ulong)0);
                return;
            }

            // The average is truncated to int, so speeds 100 and 101 give 100. An empty direction
            // gives 0.
            var averageUploadSpeed = (ulong)(uploadSpeeds.Count == 0 ? 0 : (int)uploadSpeeds.Average());
            var averageDownloadSpeed = (ulong)(downloadSpeeds.Count == 0 ? 0 : (int)downloadSpeeds.Average());
            AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudLocker, AnalyticsAction.LockerSyncSuccess, uploadSpeeds.Count, (ulong)downloadSpeeds.Count, (int?)null, averageUploadSpeed, averageDownloadSpeed);
        }

        public static void FireViewModeAnalytics(bool cloudLocker, ViewEnum viewMode)
        {
            var category = cloudLocker ? AnalyticsCategory.CloudLocker : AnalyticsCategory.LocalLocker;
            // The enum name with its first letter lowered becomes the event label.
            var viewModeName = viewMode.ToLowerFirstChar();
            AnalyticsTriggers.FireEvent(category, AnalyticsAction.SwitchViewMode, viewModeName, (bool?)null, false);
        }

        public static void FireSyncIgnoreFileEvents(IEnumerable<AnalyticsFile> files)
        {
            var fileEvents = CreateSyncIgnoreFileEvents(files);
            if (fileEvents.Count == 0)
            {
                return;
            }

            // Events fire only when at least one file name matched a sync-ignore pattern.
            SendSyncIgnoreFileEvents(fileEvents);
        }

        private static void SendSyncIgnoreFileEvents(Dictionary<string, int> eventData)
        {
            // An exception from any event is swallowed. It ends the loop without reaching the
            // caller, so later patterns are not reported.
            try
            {
                foreach (var eventKeyValue in eventData)
                {
                    // The label is the raw pattern string and the value is the number of matching
                    // files.
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.CloudLocker, AnalyticsAction.SyncIgnoreFile, eventKeyValue.Key, (ulong)eventKeyValue.Value);
                }
            }
            catch
            {
            }
        }

        private static Dictionary<string, int> CreateSyncIgnoreFileEvents(IEnumerable<AnalyticsFile> files)
        {
            var eventData = new Dictionary<string, int>();
            var defaultCount = 1;

            foreach (var file in files)
            {
                // A name matching several patterns is counted once under each of them.
                foreach (var expression in Constants.SyncIgnoreRegexList)
                {

                    // Matches test only the file name, not its path.
                    if (Regex.IsMatch(file.Name, expression))
                    {
                        if (!eventData.ContainsKey(expression))
                        {
                            eventData.Add(expression, defaultCount);
                        }
                        else
                        {
                            eventData[expression]++;
                        }
                    }
                }
            }

            return eventData;
        }
    }
}
