/*
 * Sends file, sync and view analytics events through AnalyticsTriggers and passes file groups on
 * to the moose analytics manager. File imports are reported in two phases. An intent call caches
 * each file under a prefixed random key. A later non-intent call swaps the incoming files for the
 * cached entries with the same path and prefix, and schedules those entries for removal. The
 * matched files are then counted against the sync-ignore patterns, split into extension categories
 * from the remote config, and reported on a background task. Separate methods tally sync errors by
 * code and average the transfer speeds of a successful sync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Analytics.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Analytics
{
    [AppScope(Scope.Container, true, AppUsing.App)]
    public class GoogleAnalyticsService : IGoogleAnalyticsService
    {
        private const string DEFAULT_FILE_DATA_GROUP = "other";
        private readonly IFirebaseConfigManager _firebaseConfigManager;
        private readonly IMooseAnalyticsManager _mooseAnalyticsService;
        /// <summary>
        /// Values are the files as announced at intent time; the same path can sit here under
        /// several keys.
        /// </summary>
        private readonly ConcurrentDictionary<string, AnalyticsFile> _fileSizes = new ConcurrentDictionary<string, AnalyticsFile>();
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public GoogleAnalyticsService(IFirebaseConfigManager firebaseConfigManager, IMooseAnalyticsManager mooseAnalyticsService)
        {
            _firebaseConfigManager = firebaseConfigManager;
            _mooseAnalyticsService = mooseAnalyticsService;
        }

        public void FileImportEvent(IEnumerable<AnalyticsFile> files, FileActionType fileActionType, bool isCloudLocker, bool isIntent = false, string keyPrefix = "")
        {
            if (isIntent)
            {
                //save the values for later use, because of the dragging stuff file may be used only after join or create
                foreach (var file in files)
                {
                    // Each key is the prefix plus a fresh Guid, so repeated intents for one file
                    // add new entries rather than replacing old ones.
                    _fileSizes.TryAdd($"{keyPrefix}{Guid.NewGuid()}", file);
                }
            }
            else
            {
                //getting file and extension from cache
                //saving new files for later to track extension category
                files = GetSizesFromCache(files, keyPrefix).ToList();
                //send only for regular imports
                if (fileActionType != FileActionType.DeletingFile)
                {
                    // From here, files holds only the cached copies matched by path and prefix, so
                    // a file never announced as intent is left out of both the sync-ignore and
                    // action events.
                    FireSyncIgnoreFileEvents(files);
                }
            }

            var analyticsCategory = isCloudLocker
                ? AnalyticsCategory.FileSystem
                : AnalyticsCategory.Local;

            // Intent calls report the files they were given; non-intent calls report the cached
            // matches, which may be an empty list.
            FileActionEvent(files, analyticsCategory, fileActionType, isIntent);
        }

        public IEnumerable<AnalyticsFile> GetSizesFromCache(IEnumerable<AnalyticsFile> files, string keyPrefix = "")
        {
            // The key only has to contain the prefix anywhere, and an empty prefix matches every
            // key. Paths compare without regard to case. ToArray takes a snapshot, so the removal
            // below cannot change what is returned.
            var data = _fileSizes.Where(fs => files.Any(f => fs.Key.Contains(keyPrefix) && f.Path.EqualsIgnoringCase(fs.Value.Path))).ToArray();
            // Removal runs through TaskRunner, so the entries may still be in the cache when this
            // method returns.
            TaskRunner.Run(RemoveFiles, data);
            return data.Select(item => item.Value);
        }

        private void RemoveFiles(KeyValuePair<string, AnalyticsFile>[] list)
        {
            foreach (var fs in list)
            {
                // TryRemove does nothing for a key that is already gone.
                _fileSizes.TryRemove(fs.Key, out _);
            }
        }

        public void FileActionEvent(IEnumerable<AnalyticsFile> files, AnalyticsCategory analyticsCategory, FileActionType fileActionType, bool isIntent = false)
        {
            try
            {
                // No files means no events at all; any exception below is swallowed by the catch.
                if (!files.Any())
                {
                    return;
                }

                // SplitByCategory is a lazy iterator, so HandleEvent and the loop below each run
                // the split again and read the remote config again.
                var fileCatList = SplitByCategory(files);

                TaskRunner.Run(HandleEvent, fileCatList, analyticsCategory, fileActionType, isIntent);

                foreach (var fileCat in fileCatList)
                {
                    // Each category group becomes its own moose action.
                    _mooseAnalyticsService.TriggerMooseAction(AnalyticsMessageType.FileEvent, fileCat);
                }
            }
            catch (Exception)
            {
                //gtm events failed to be sent
            }
        }

        public void FireLockerVersionEvents(Dictionary<string, int> lockerVersions)
        {
            // Locker version as a Key. Locker Count with this version as a Value.
            foreach (var version in lockerVersions)
            {
                // The key is the version, sent as the label; the number of lockers with that
                // version is sent as the value.
                AnalyticsTriggers.FireEvent(AnalyticsCategory.FileSystem, AnalyticsAction.CloudLockerVersion, version.Key, (ulong)version.Value);
            }
        }

        public void FireSharedLockersCount(int count)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Sharing, AnalyticsAction.CountSharedLockersAccessible, string.Empty, (ulong)count);
        }

        private IEnumerable<AnalyticsFileData> SplitByCategory(IEnumerable<AnalyticsFile> files)
        {
            var items = files.ToList();
            // Each entry maps a category name to extensions written without the leading dot.
            var categories = _firebaseConfigManager.ExtensionCategories.Value;

            if (categories == null)
            {
                // Without a category config, all files are reported as one group under the default
                // name.
                yield return new AnalyticsFileData(DEFAULT_FILE_DATA_GROUP, GetFileSizeInBytes(items), items.Count);
                yield break;
            }

            foreach (var category in categories)
            {
                // Find our files in a category
                var categoryFiles = items.Where(file => category.Value.Any(ext => file.Extension.EqualsIgnoringCase("." + ext))).ToList();
                // An extension listed under two categories puts the file in both groups, and a
                // category with no matching files yields no group.
                if (categoryFiles.Count == 0)
                {
                    continue;
                }

                yield return new AnalyticsFileData(category.Key, GetFileSizeInBytes(categoryFiles), categoryFiles.Count);
            }

            // And there is still uncategorized files. They are all grouped in %other%
            // This is all files whose extensions weren't found before
            var filesWithNoCategory = GetFilesWithNoCategory(items);
            // Files are counted here, not bytes; a group is emitted only when some file matched no
            // category.
            if (filesWithNoCategory.Count > 0)
            {
                yield return filesWithNoCategory;
            }
        }

        private AnalyticsFileData GetFilesWithNoCategory(IEnumerable<AnalyticsFile> files)
        {
            var categories = _firebaseConfigManager.ExtensionCategories.Value;
            // These are the extensions of every category together; a file is left uncategorized
            // only if it matches none of them.
            var allExtensions = categories.Values.SelectMany(c => c); // all dependent extensions.
            var filesWithNoCategory = files
                .Where(file => allExtensions.All(ext => !file.Extension.EqualsIgnoringCase("." + ext))) // All files not from these extensions
                .ToList();

            return new AnalyticsFileData(DEFAULT_FILE_DATA_GROUP, GetFileSizeInBytes(filesWithNoCategory), filesWithNoCategory.Count);
        }

        private ulong GetFileSizeInBytes(IEnumerable<AnalyticsFile> files)
        {
            // Sizes are summed as long and the total is cast to ulong.
            return (ulong)files.Sum(item => (long)item.Size);
        }

        private void HandleEvent(IEnumerable<AnalyticsFileData> data, AnalyticsCategory analyticsCategory,
            FileActionType fileActionType, bool isIntent)
        {
            AnalyticsCustomDim dim;
            // Only add, decrypt, export and delete actions produce an event; any other type sends
            // nothing.
            switch (fileActionType)
            {
                case FileActionType.Add:
                    dim = AnalyticsCustomDim.AddFile;
                    break;
                case FileActionType.Decrypt:
                    dim = AnalyticsCustomDim.DecryptFile;
                    break;
                case FileActionType.Export:
                    dim = AnalyticsCustomDim.ExportFile;
                    break;
                case FileActionType.DeletingFile:
                    DeleteFileEvent(data, analyticsCategory, isIntent);
                    return;
                default:
                    return;
            }

            // The intent flag picks the intent action or the success action; the custom dimension
            // records which file action it was.
            AnalyticsTriggers.FireEvent(analyticsCategory, isIntent ? AnalyticsAction.AddFileIntent : AnalyticsAction.AddFileSuccess, dim, data);
        }

        private void DeleteFileEvent(IEnumerable<AnalyticsFileData> analyticsData,
            AnalyticsCategory analyticsCategory, bool isIntent)
        {
            // A delete intent is reported with the sync-ignore action instead of a delete action.
            AnalyticsTriggers.FireEvent(analyticsCategory, isIntent ? AnalyticsAction.SyncIgnore : AnalyticsAction.DeleteFileSuccess, analyticsData);
        }

        /// <summary>
        ///     Fires analytics error events for each different error code occurrences
        /// </summary>
        public void FireSyncErrors(List<SimplifiedNLCloudFile> files)
        {
            if (files == null || files.Count == 0)
            {
                return;
            }

            // Failures are tallied per error code; for example, codes 5, 5 and 7 give {5: 2, 7:
            // 1}, which sends two events.
            var errorCodes = new Dictionary<int, int>();
            foreach (var file in files.ToList())
            {
                if (errorCodes.ContainsKey(file.Code))
                {
                    errorCodes[file.Code]++;
                }
                else
                {
                    errorCodes.Add(file.Code, 1);
                }
            }

            foreach (var errorCode in errorCodes)
            {
                // The error code is the label, and the number of files that failed with it is sent
                // as the last argument.
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sync, AnalyticsAction.SyncFileFail, errorCode.Key.ToString(), null, errorCode.Value);
                _logger.Warning($"File Sync Failed. File count: {errorCode.Value} with error code: {errorCode.Key}");
            }
        }

        /// <summary>
        ///     Fires analytics error events for total locker sync failure
        /// </summary>
        public void FireLockerSyncError(EvriLix.Core.Communication.Models.NLCloudSyncResult result)
        {
            // A null result gives a null code, which is logged as 0.
            var errorCode = (ulong?)result?.ErrorCode;
            // The label comes from the details message first, then from Error if it is not blank,
            // and otherwise from the unknown-error label with its first letter lowercased.
            var label = result?.Details?.Message ?? (string.IsNullOrWhiteSpace(result?.Error) ? AnalyticsLabel.UnknownError.ToLowerFirstChar().ToString() : result.Error);

            AnalyticsTriggers.FireEvent(AnalyticsCategory.Sync, AnalyticsAction.SyncLockerFail, label, errorCode);
            _logger.Warning($"Locker sync failed with error code {errorCode ?? 0}");
        }

        /// <summary>
        ///     Fires analytics events to track the data involved in a successful sync
        ///     files downloaded, average download speeds and active downloads,
        ///     files uploaded, average upload speeds and active uploads
        /// </summary>
        public void FireLockerSyncSuccess(EvriLix.Core.Communication.Models.NLCloudSyncResult result)
        {
            if (result.Files.Count == 0)
            {
                // A sync with no files sends a bare success event without counts or speeds.
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sync, AnalyticsAction.SyncLockerSuccess);
                return;
            }

            var downloadSpeeds = new List<int>();
            var uploadSpeeds = new List<int>();

            foreach (var file in result.Files)
            {
                // Files with a speed of 0 are left out of both the counts and the averages.
                if (file.Direction == DirectionEnum.Down && file.AverageSpeed != 0)
                {
                    downloadSpeeds.Add(file.AverageSpeed);
                }

                if (file.Direction == DirectionEnum.Up && file.AverageSpeed != 0)
                {
                    uploadSpeeds.Add(file.AverageSpeed);
                }
            }

            if (downloadSpeeds.Count == 0 && uploadSpeeds.Count == 0)
            {
                // Files were present, but none had a non-zero speed, so counts and speeds are all
                // sent as zero.
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Sync, AnalyticsAction.SyncLockerSuccess, 0, 0, null, 0, 0);
                return;
            }

            // Average returns a double, and the cast truncates it; for example, speeds 3 and 4
            // average to 3.5 and are sent as 3.
            var avgDownSpeed = (ulong)(downloadSpeeds.Count != 0 ? downloadSpeeds.Average() : 0);
            var avgUpSpeed = (ulong)(uploadSpeeds.Count != 0 ? uploadSpeeds.Average() : 0);

            AnalyticsTriggers.FireEvent(AnalyticsCategory.Sync, AnalyticsAction.SyncLockerSuccess, downloadSpeeds.Count, (ulong)uploadSpeeds.Count, null, avgDownSpeed, avgUpSpeed);
        }

        public void FireViewModeAnalytics(bool cloudLocker, ViewEnum viewMode)
        {
            var category = cloudLocker ? AnalyticsCategory.FileSystem : AnalyticsCategory.Local;
            // The view mode name, with its first letter lowercased, is the label.
            var name = viewMode.ToLowerFirstChar();

            AnalyticsTriggers.FireEvent(category, AnalyticsAction.ViewModeSelection, name);
        }

        public void FireSyncIgnoreFileEvents(IEnumerable<AnalyticsFile> files)
        {
            var eventData = CreateSyncIgnoreFileEvents(files);
            if (eventData.Count == 0)
            {
                return;
            }

            SendSyncIgnoreFileEvents(eventData);
        }

        private void SendSyncIgnoreFileEvents(Dictionary<string, int> eventData)
        {
            try
            {
                foreach (var evt in eventData)
                {
                    // Each pattern is the label, and the number of files matching it is the value;
                    // failures are swallowed.
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.SyncIgnore, evt.Key, (ulong)evt.Value);
                }
            }
            catch
            {
                //gtm events failed to be sent
            }
        }

        private Dictionary<string, int> CreateSyncIgnoreFileEvents(IEnumerable<AnalyticsFile> files)
        {
            const int value = 1;
            var results = new Dictionary<string, int>();

            foreach (var file in files)
            {
                // Every file is tested against every pattern, so a file matching two patterns
                // counts toward both.
                foreach (var regex in EvriLix.Data.Defaults.Constants.SyncIgnoreRegexList)
                {
                    if (!System.Text.RegularExpressions.Regex.IsMatch(file.Name, regex))
                    {
                        continue;
                    }

                    if (!results.ContainsKey(regex))
                    {
                        results.Add(regex, value);
                    }
                    else
                    {
                        results[regex]++;
                    }
                }
            }

            return results;
        }

        public string GetFileCategory(string extension)
        {
            var categories = _firebaseConfigManager.ExtensionCategories.Value;
            if (categories == null)
            {
                return DEFAULT_FILE_DATA_GROUP;
            }

            foreach (var category in categories)
            {
                // The first category in the dictionary's order that lists the extension wins; the
                // comparison uses current-culture rules and ignores case.
                if (category.Value.Any(ext => extension.Equals("." + ext, StringComparison.CurrentCultureIgnoreCase)))
                {
                    return category.Key;
                }
            }

            return DEFAULT_FILE_DATA_GROUP;
        }
    }
}
