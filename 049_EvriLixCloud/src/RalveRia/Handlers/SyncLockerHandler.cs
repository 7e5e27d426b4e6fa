/*
 * Syncs a mounted locker's decrypted folder with the cloud through repeated native sync batches
 * and converts the outcome into a RalveRiaSyncResult. SyncLockerContents checks for an unlocked
 * instance and a mounted container. It then runs CallLockerSync on a thread-pool thread, with a
 * progress listener that lives until the result is processed. CallLockerSync collects files across
 * batches and raises FilesBatchSyncCompleted after each batch that asks for a repeat.
 * ProcessSyncResult then picks a single overall error, and ConvertFileInfoToCloudFile roots each
 * native file path in the decrypted folder.
 */
using System;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Internal;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using ralveria_bridge;
using FileInfo = ralveria_bridge.FileInfo;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    /// <summary>
    /// Syncs a mounted locker's decrypted folder with the cloud, repeating native sync batches
    /// until none remain, and maps the combined file list into an RalveRiaSyncResult.
    /// </summary>
    internal class SyncLockerHandler : ISyncLockerHandler
    {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly ILockerMountInfoService _lockerMountInfoService;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        /// <summary>
        /// Raised on the sync worker thread, not the caller's thread, once for each batch that asks
        /// for another round.
        /// </summary>
        public event EventHandler FilesBatchSyncCompleted;

        public SyncLockerHandler(INLCoreInitializer ralveRiaInitializer,
            ILockerMountInfoService lockerMountInfoService,
            INLCoreErrorHelper ralveRiaErrorHelper,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _ralveRiaInitializer = ralveRiaInitializer;
            _lockerMountInfoService = lockerMountInfoService;
        }

        public async Task<RalveRiaSyncResult> SyncLockerContents(Locker locker,
            Action<RalveRiaLockerSyncStatusReportUnit> progressCallback)
        {
            if (_ralveRiaInitializer.UnlockedInstance is null)
                throw new RalveRiaNotInitializedException();

            // The container supplies DecryptedPath, which is both the folder handed to native sync
            // and the root used to rebuild file paths.
            if (!_lockerMountInfoService.IsMounted(locker.Path, out ILockerContainer container))
                throw new RalveRiaOperationException("Unable to get force revert read-only locker as it is not mounted.");

            // The return sits inside the using block, so the listener is disposed only after
            // ProcessSyncResult has built the result.
            using (var progressListener = new RalveRiaSyncProgressListener(locker.LockerId, progressCallback))
            {
                var syncResult = await Task.Run(() =>
                {
                    return CallLockerSync(locker.LockerId, container.DecryptedPath, progressListener);
                });

                return ProcessSyncResult(syncResult, locker, container.DecryptedPath);
            }
        }

        private SyncResult CallLockerSync(Guid lockerId, string path, RalveRiaSyncProgressListener progressListener)
        {
            SyncResult batchResult;
            var allFiles = new System.Collections.Generic.List<FileInfo>();

            // Batches repeat while the native side sets SyncRepeatRequired and no error object
            // came back. Any non-null Error ends the loop, even one that IsErrorState does not
            // treat as an error.
            do
            {
                _logger.Info($"[ralveria] Syncing locker `{lockerId}` contents.", MelranexLoggerScope.FileProtect);

                batchResult = _ralveRiaInitializer.UnlockedInstance.LockerSyncNoLoad(lockerId.ToString(),
                    path, progressListener.GetProgressListenerProxy());
                _logger.Info(
                    $"[ralveria] Locker `{lockerId}` sync returned code `{batchResult.Error?.Code ?? 0}`, `{batchResult.Files?.Count ?? 0}` file(s), repeat required: `{batchResult.SyncRepeatRequired}`.",
                    MelranexLoggerScope.FileProtect);

                if (batchResult.Error.IsErrorState())
                {
                    _ralveRiaErrorReporter.ReportError(batchResult.Error);
                }
                // Files accumulate over all batches: batches returning 5, 3 and 0 files give one
                // list of 8.
                if (batchResult.Files != null) allFiles.AddRange(batchResult.Files);
                if (batchResult.SyncRepeatRequired) FilesBatchSyncCompleted?.Invoke(this, EventArgs.Empty);
            } while (batchResult.SyncRepeatRequired && batchResult.Error == null);

            // Only the file list spans all batches; TreeEtag, IconsUpdated and Error come from the
            // last batch.
            return new SyncResult(allFiles, true, false, 0, batchResult.TreeEtag, batchResult.IconsUpdated, batchResult.Error);
        }

        private RalveRiaSyncResult ProcessSyncResult(SyncResult syncResult, Locker locker, string sourcePath)
        {
            var cloudSyncResult = new RalveRiaSyncResult
            {
                Success = syncResult.SyncCompleted,
                AlternativeName = LockerContainerPath.GetUnextendedName(locker.Path),
                Files = syncResult.Files.SelectToArray(f => ConvertFileInfoToCloudFile(f, sourcePath))
            };

            // A sync-level error wins. Otherwise the first file carrying an error stands for the
            // whole sync, and later file errors stay only on their own entries.
            var serverError = syncResult.Error ?? syncResult.Files.FirstOrDefault(f => f.Error != null)?.Error;
            if (serverError is null || !serverError.IsErrorState())
                return cloudSyncResult;

            _logger.Warning(
                $"RalveRia error while syncing, code: {serverError.Code}, message: {serverError.Message}");
            cloudSyncResult.Success = false;
            cloudSyncResult.Error = _ralveRiaErrorHelper.GenerateRalveRiaError(serverError.Code);

            // Checksum errors also get an error-level log with the user and locker ids, plus an
            // analytics event; the returned result is the same as for other errors.
            if (_ralveRiaErrorHelper.IsChecksumError(serverError.Code))
            {
                _logger.Error(
                    $"Detected checksum error when syncing, user id: {locker.UserId}, locker id: {locker.LockerId}");
                AnalyticsTriggers.FireEvent(AnalyticsCategory.syncErrors, AnalyticsAction.checksumError);
            }

            return cloudSyncResult;
        }

        private RalveRiaFileInfo ConvertFileInfoToCloudFile(FileInfo fileInfo, string sourcePath)
        {
            var path = fileInfo.Path;

            // If combining or prefix removal throws, the entry keeps whatever path had been
            // reached, at worst the native relative path, and the file is still returned.
            try
            {
                path = IO.PathCombine(sourcePath, path);
                path = IO.RemoveLongPathPrefix(path);
            }
            catch (Exception e)
            {
                _logger.Warning($"Error {e.GetType().Name} while combining file path with locker root path: `{e.Message}`.");
            }

            var result = new RalveRiaFileInfo
            {
                Id = Guid.Parse(fileInfo.Id),
                Path = path,
                Direction = fileInfo.Action.ToDirectionEnum(),
                Type = CloudItemType.Unknown,
                FileStatus = FileStatus.Unknown,
                SyncStatus = SyncStatus.Synced
            };
            // Synced and Unknown are set first, and FillOutErrorInfo then receives the entry
            // together with the native file error.
            _ralveRiaErrorHelper.FillOutErrorInfo(result,
                fileInfo.Error);
            return result;
        }
    }
}
