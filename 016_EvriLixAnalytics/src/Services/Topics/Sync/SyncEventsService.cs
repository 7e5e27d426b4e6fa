/*
 * Converts cloud-sync outcomes into analytics: locker-level success and failure, per-file
 * failures, and bare events for the sync-failure handlers. Handlers whose names end in Deprecated
 * take NL cloud types, and their counterparts take RalveRia types. Both kinds reduce their input
 * to counts, error codes and labels through private helpers, then share DoSyncFileFail or
 * DoSyncLockerSuccess. Those fire generic AnalyticsTriggers events and, when a locker is given,
 * upstream and downstream reports to the injected cloud-sync reporter. Failures are also logged as
 * warnings, and every handler works synchronously and returns a completed task.
 */
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.CloudSync;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.Sync;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Lockers;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.Analytics.Services.Topics.Sync
{
    public class SyncEventsService : IGrpcService<ISyncEventsService>, ISyncEventsService
    {
        private readonly IMooseCloudSyncEventsService _mooseCloudSyncEventsService;
        private readonly IMelranexLogger _logger;

        public SyncEventsService(IMooseCloudSyncEventsService mooseCloudSyncEventsService,
            IMelranexLogger logger)
        {
            _mooseCloudSyncEventsService = mooseCloudSyncEventsService;
            _logger = logger;
        }

        public Task LockerSyncStart()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.Sync,
                AnalyticsAction.SyncLockerStart);
            return Task.CompletedTask;
        }

        public Task SyncLockerFailDeprecated(NLCloudSyncResult result)
        {
            // The helper leaves errorCode null for a null result or a code at or below 1, and the
            // ?? fallback then logs it as 0. Example: code 5 gives event value 5 and "error code
            // 5" in the log.
            GetErrorsFromSyncResult(result, out ulong? errorCode, out string errorLabel);

            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.Sync,
                AnalyticsAction.SyncLockerFail,
                errorLabel,
                errorCode);

            _logger.Warning($"Locker sync failed with error code {errorCode ?? 0}");

            return Task.CompletedTask;
        }

        public Task SyncLockerFail(RalveRiaSyncResult result)
        {
            // Same flow, but the code comes from result.Error, so a missing Error also leaves
            // errorCode null.
            GetErrorsFromSyncResult(result, out ulong? errorCode, out string errorLabel);

            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.Sync,
                AnalyticsAction.SyncLockerFail,
                errorLabel,
                errorCode);

            _logger.Warning($"Locker sync failed with error code {errorCode ?? 0}");

            return Task.CompletedTask;
        }

        public Task SyncFileFailDeprecated(SimplifiedNLCloudFile[] files, int batchSize, Locker locker)
        {
            // Null or empty arrays are ignored, with no event, log or reporter call.
            if (files == null || files.Length == 0)
            {
                return Task.CompletedTask;
            }

            // Each distinct file error code becomes one entry mapped to the number of files that
            // have it.
            Dictionary<int, int> errorCodesByFailedFilesDictionary = GetErrorTypesFromCloudFiles(files);
            // Files whose direction is neither Upload nor Download still count in the error tally
            // but in neither direction count.
            int upFailedFilesCount = files.Count(f => f.Direction == DirectionEnum.Upload);
            int downFailedFilesCount = files.Count(f => f.Direction == DirectionEnum.Download);

            // This overload passes the caller's batchSize through unchanged, whereas SyncFileFail
            // uses files.Length.
            DoSyncFileFail(errorCodesByFailedFilesDictionary, batchSize, upFailedFilesCount, downFailedFilesCount, locker);
            return Task.CompletedTask;
        }

        public Task SyncFileFail(RalveRiaFileInfo[] files, Locker locker)
        {
            if (files == null || files.Length == 0)
            {
                return Task.CompletedTask;
            }

            Dictionary<int, int> errorCodesByFailedFilesDictionary = GetErrorTypesFromCloudFiles(files);
            int upFailedFilesCount = files.Count(f => f.Direction == DirectionEnum.Upload);
            int downFailedFilesCount = files.Count(f => f.Direction == DirectionEnum.Download);

            // Batch size here is the number of failed files passed in.
            DoSyncFileFail(errorCodesByFailedFilesDictionary, files.Length, upFailedFilesCount, downFailedFilesCount, locker);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fires one generic event and one warning per distinct error code. Then, only if a locker
        /// is given, it sends one failure report per direction that has failed files. Example:
        /// codes [3, 3, 7] with two uploads and one download give events (label "3", count 2) and
        /// (label "7", count 1), then an upstream report for 2 files and a downstream report for 1.
        /// </summary>
        private void DoSyncFileFail(Dictionary<int, int> errorDictionary, int batchSize, int upFailedFilesCount, 
            int downFailedFilesCount, Locker locker)
        {
            foreach (KeyValuePair<int, int> errorCode in errorDictionary)
            {
                AnalyticsTriggers.FireEvent(
                    AnalyticsCategory.Sync,
                    AnalyticsAction.SyncFileFail,
                    errorCode.Key.ToString(),
                    null,
                    errorCode.Value);

                _logger.Warning($"File Sync Failed. File count: {errorCode.Value} with error code: {errorCode.Key}");
            }

            // Without a locker, the generic events and warnings have already been sent, but the
            // reporter is skipped.
            if (locker == null)
            {
                return;
            }

            // A direction is reported only if it has at least one failed file, so a batch of only
            // downloads produces no upstream report.
            if (upFailedFilesCount > 0)
            {
                _mooseCloudSyncEventsService.CloudSyncUpstream(
                    DalnerioEventStatus.DalnerioEventStatusFailureDueToRuntimeException,
                    DalnerioEventTrigger.DalnerioEventTriggerApp,
                    upFailedFilesCount,
                    batchSize,
                    locker,
                    MooseHelper.GetSyncTrigger());
            }
            if (downFailedFilesCount > 0)
            {
                _mooseCloudSyncEventsService.CloudSyncDownstream(
                    DalnerioEventStatus.DalnerioEventStatusFailureDueToRuntimeException,
                    DalnerioEventTrigger.DalnerioEventTriggerApp,
                    downFailedFilesCount,
                    batchSize,
                    locker,
                    MooseHelper.GetSyncTrigger());
            }
        }

        public Task SyncLockerSuccessDeprecated(NLCloudSyncResult result, Locker locker)
        {
            // result and its Files list are dereferenced without a null check, so callers must
            // supply both.
            List<ICloudFile> allFiles = result.Files;

            // An empty file list sends only the bare success event, with no reporter calls even
            // when a locker is given.
            if (allFiles.Count == 0)
            {
                DoEmptySyncLockerSuccess();
                return Task.CompletedTask;
            }

            List<int> distanceUpList = new List<int>();
            List<int> distanceDownList = new List<int>();

            // Only files with a nonzero average speed reach the lists, so the direction counts
            // passed on cover those files alone, while batchSize is the full file count.
            foreach (ICloudFile file in allFiles)
            {
                GetFilesBasedOnSpeedAndDirection(file, distanceUpList, distanceDownList);
            }

            // Average returns a double that the cast truncates: speeds 100 and 251 give 175.5,
            // sent as 175. An empty list yields 0 instead of calling Average, which throws on an
            // empty sequence.
            ulong upFileAverage = distanceUpList.Count != 0 ? (ulong)distanceUpList.Average() : 0;
            ulong downFileAverage = distanceDownList.Count != 0 ? (ulong)distanceDownList.Average() : 0;

            DoSyncLockerSuccess(allFiles.Count, distanceUpList.Count, upFileAverage, distanceDownList.Count, downFileAverage, locker);
            return Task.CompletedTask;
        }

        public Task SyncLockerSuccess(RalveRiaSyncResult result, Locker locker)
        {
            RalveRiaFileInfo[] allFiles = result.Files;

            if (allFiles.Length == 0)
            {
                DoEmptySyncLockerSuccess();
                return Task.CompletedTask;
            }

            int upFilesCount = 0;
            int downFilesCount = 0;

            // Counts every file by direction with no speed filter; with no speed data here, both
            // averages passed on are 0.
            foreach (RalveRiaFileInfo file in allFiles)
            {
                switch (file.Direction)
                {
                    case DirectionEnum.Upload:
                        upFilesCount++;
                        break;
                    case DirectionEnum.Download:
                        downFilesCount++;
                        break;
                }
            }

            DoSyncLockerSuccess(allFiles.Length, upFilesCount, 0, downFilesCount, 0, locker);
            return Task.CompletedTask;
        }

        private void DoEmptySyncLockerSuccess()
        {
            AnalyticsTriggers.FireEvent(
                   AnalyticsCategory.Sync,
                   AnalyticsAction.SyncLockerSuccess);
        }

        /// <summary>
        /// Fires the locker success event with both direction counts and average speeds. Then, only
        /// when a locker is given, it sends success reports for both directions, even a direction
        /// with no files. Each report has 0 in the slot the failure path fills with a failed-file
        /// count, and batchSize as the total file count.
        /// </summary>
        private void DoSyncLockerSuccess(int batchSize, int upFilesCount, ulong upFileAverage, 
            int downFilesCount, ulong downFileAverage, Locker locker)
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.Sync,
                AnalyticsAction.SyncLockerSuccess,
                upFilesCount,
                (ulong)downFilesCount,
                null,
                upFileAverage,
                downFileAverage);

            if (locker == null)
            {
                return;
            }

            _mooseCloudSyncEventsService.CloudSyncUpstream(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerApp, 0, batchSize, locker,
                MooseHelper.GetSyncTrigger());

            _mooseCloudSyncEventsService.CloudSyncDownstream(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerApp, 0, batchSize, locker,
                MooseHelper.GetSyncTrigger());
        }

        public Task SyncFailCancel()
        {
            // SyncFailCancel, SyncFailExportAndSync and SyncFailSyncWithoutSaving each fire a bare
            // ErrorEvents event with no label or value.
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.ErrorEvents,
                AnalyticsAction.SyncFailCancel);
            return Task.CompletedTask;
        }

        public Task SyncFailExportAndSync()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.ErrorEvents,
                AnalyticsAction.SyncFailExportAndSync);
            return Task.CompletedTask;
        }

        public Task SyncFailSyncWithoutSaving()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.ErrorEvents,
                AnalyticsAction.SyncFailSyncWithoutSaving);
            return Task.CompletedTask;
        }

        /// <summary>
        /// ErrorCode is cast to int? for the comparison, and only codes above 1 are kept. The label
        /// falls back from Details.Message to Error, then to the Restricted label passed through
        /// ToLowerFirstChar.
        /// </summary>
        private void GetErrorsFromSyncResult(NLCloudSyncResult result, out ulong? errorCode, out string errorLabel)
        {
            errorCode = null;

            if (result != null && (int?)result.ErrorCode > 1)
            {
                errorCode = (ulong)result.ErrorCode;
            }

            errorLabel = result?.Details?.Message;

            if (string.IsNullOrWhiteSpace(errorLabel))
            {
                errorLabel = !string.IsNullOrWhiteSpace(result?.Error) ? result.Error : AnalyticsLabel.Restricted.ToLowerFirstChar();
            }
        }

        private void GetErrorsFromSyncResult(RalveRiaSyncResult result, out ulong? errorCode, out string errorLabel)
        {
            errorCode = null;

            // The lifted comparison is false when Error is null, so errorCode stays null. Blank
            // Details go straight to the Restricted label, with no second fallback.
            if (result != null && result.Error?.Code > 1)
            {
                errorCode = (ulong?)result.Error?.Code;
            }

            errorLabel = result?.Error?.Details;

            if (string.IsNullOrWhiteSpace(errorLabel))
            {
                errorLabel = AnalyticsLabel.Restricted.ToLowerFirstChar();
            }
        }

        private Dictionary<int, int> GetErrorTypesFromCloudFiles(SimplifiedNLCloudFile[] files)
        {

            Dictionary<int, int> errorDictionary = new Dictionary<int, int>();

            foreach (SimplifiedNLCloudFile file in files)
            {
                // TryGetValue leaves existingValue at 0 for a new code, so the first file stores 1
                // and each later one adds 1.
                errorDictionary.TryGetValue(file.Code, out int existingValue);
                errorDictionary[file.Code] = existingValue + 1;
            }

            return errorDictionary;
        }

        private Dictionary<int, int> GetErrorTypesFromCloudFiles(RalveRiaFileInfo[] files)
        {
            Dictionary<int, int> errorDictionary = new Dictionary<int, int>();
            foreach (RalveRiaFileInfo file in files)
            {
                // Files without an Error are counted under code 0.
                int errorCode = file.Error?.Code ?? 0;

                errorDictionary.TryGetValue(errorCode, out int existingValue);
                errorDictionary[errorCode] = existingValue + 1;
            }

            return errorDictionary;
        }

        /// <summary>
        /// Drops files with zero speed and files whose direction is neither Upload nor Download;
        /// all others add their speed to the list for their direction.
        /// </summary>
        private void GetFilesBasedOnSpeedAndDirection(ICloudFile file, List<int> distanceUpList, List<int> distanceDownList)
        {
            if (file.AverageSpeed == 0)
            {
                return;
            }

            if (file.Direction == DirectionEnum.Upload)
            {
                distanceUpList.Add(file.AverageSpeed);
            }
            else if (file.Direction == DirectionEnum.Download)
            {
                distanceDownList.Add(file.AverageSpeed);
            }
        }
    }
}
