/*
 * Turns user actions in a locker's folder view into two kinds of analytics records. One kind is an
 * AnalyticsTriggers.FireEvent call with a category, action and label or custom dimension. The
 * other is a call on the Moose content-management service (Add, Open, Delete, Move, Rename or
 * ExportDecrypted) that carries a status, trigger, count, size, file type, a file/folder flag and
 * the locker. Public methods come in attempt, success and failure variants. Single items and whole
 * selections share the two private SendMooseEvent overloads. A selection's files are grouped per
 * category by the file analytics service and reported once per group, and its folders are reported
 * together in one call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.ContentManagement;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.FileSystem.Local;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Analytics.Services.Topics.FileSystem.Local
{
    /// <summary>
    /// Holds no state besides its three injected dependencies, so concurrent calls share nothing
    /// mutable here. Every public method returns a Task; the synchronous ones return
    /// Task.CompletedTask, and an exception in those is thrown straight to the caller rather than
    /// stored in the task.
    /// </summary>
    public class FileEventsService : IFileEventsService
    {
        /// <summary>
        /// Only used by the methods that wrap their work in try/catch, to record a warning instead
        /// of letting the exception propagate.
        /// </summary>
        private readonly IMelranexLogger _logger;

        /// <summary>
        /// Supplies the per-category grouping of a selection's files and resolves single extensions
        /// to a category string.
        /// </summary>
        private readonly IFileAnalyticsService _fileAnalyticsService;
        /// <summary>
        /// Receives every Moose event; its methods are passed as delegates to SendMooseEvent, so
        /// they must keep the seven-parameter shape of that Func.
        /// </summary>
        private readonly IMooseContentManagementEventsService _mooseContentManagementEventsService;

        public FileEventsService(IFileAnalyticsService fileAnalyticsService,
            IMooseContentManagementEventsService mooseContentManagementEventsService,
            IMelranexLogger logger)
        {
            _fileAnalyticsService = fileAnalyticsService;
            _mooseContentManagementEventsService = mooseContentManagementEventsService;
            _logger = logger;
        }

        /// <summary>
        /// Records two things: the export tap, and a Moose ExportDecrypted attempt for the
        /// selection. Any exception from either step is logged as a warning and the returned task
        /// still completes normally.
        /// </summary>
        public async Task ExportDecryptedOriginalAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem,
            AnalyticsCustomDim customDimension)
        {
            try
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap, AnalyticsAction.ItemsExport,
                    AnalyticsLabel.Original, customDimension);

                // This check comes after FireEvent, so the tap is counted even when the locker or
                // selection is null, while the Moose event needs both.
                if (locker == null || analyticsFileSystem == null)
                {
                    return;
                }

                // Passes the ExportDecrypted method group as the delegate; SendMooseEvent invokes
                // it once per file category group and once more if any folders are selected.
                await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.ExportDecrypted,
                    eventStatus: DalnerioEventStatus.EventAttempt);
            }
            catch (Exception e)
            {
                _logger.Warning("Sending export decryped attempt to analytics failed", e);
            }
        }

        /// <summary>
        /// Differs from the original-export variant only in the Copy label on the tap event; the
        /// Moose payload is identical, so Moose cannot tell the two exports apart.
        /// </summary>
        public async Task ExportDecryptedCopyAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem,
            AnalyticsCustomDim customDimension)
        {
            try
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap, AnalyticsAction.ItemsExport,
                    AnalyticsLabel.Copy, customDimension);

                if (locker == null || analyticsFileSystem == null)
                {
                    return;
                }

                await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.ExportDecrypted,
                    eventStatus: DalnerioEventStatus.EventAttempt);
            }
            catch (Exception e)
            {
                _logger.Warning("Sending export decryped attempt to analytics failed", e);
            }
        }

        /// <summary>
        /// Fires only the tap-style success event; the Moose success for the same export comes from
        /// ExportDecryptedOriginalSuccessFiles, which the caller has to invoke separately.
        /// </summary>
        public Task ExportDecryptedOriginalSuccess(AnalyticsCustomDim customDimension)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap, AnalyticsAction.ItemsExportSuccess,
                AnalyticsLabel.Original, customDimension);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Copy-labelled counterpart of the original-export success event, also with no Moose call
        /// and no try/catch.
        /// </summary>
        public Task ExportDecryptedCopySuccess(AnalyticsCustomDim customDimension)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap, AnalyticsAction.ItemsExportSuccess,
                AnalyticsLabel.Copy, customDimension);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Moose-only success report for an original export; with a null locker or selection
        /// nothing is sent and no tap event is fired here.
        /// </summary>
        public async Task ExportDecryptedOriginalSuccessFiles(Locker locker, AnalyticsFileSystem analyticsFileSystem)
        {
            try
            {
                if (locker == null || analyticsFileSystem == null)
                {
                    return;
                }

                await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.ExportDecrypted,
                    eventStatus: DalnerioEventStatus.EventSuccess);
            }
            catch (Exception e)
            {
                _logger.Warning("Sending export decrypted success to analytics failed", e);
            }
        }

        /// <summary>
        /// Sends the same ExportDecrypted success payload as the original-export variant; only the
        /// method name differs.
        /// </summary>
        public async Task ExportDecryptedCopySuccessFiles(Locker locker, AnalyticsFileSystem analyticsFileSystem)
        {
            try
            {
                if (locker == null || analyticsFileSystem == null)
                {
                    return;
                }

                await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.ExportDecrypted,
                    eventStatus: DalnerioEventStatus.EventSuccess);
            }
            catch (Exception e)
            {
                _logger.Warning("Sending export decrypted success to analytics failed", e);
            }
        }

        /// <summary>
        /// Fires the folder-created tap event before the null check, so it is recorded even when no
        /// locker is given.
        /// </summary>
        public Task CreateFolderSuccess(Locker locker)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap,
                AnalyticsAction.LockerCreateNewFolderSuccess);

            if (locker == null)
            {
                return Task.CompletedTask;
            }

            // Reports one folder with size -1, the same size the selection path uses for folders;
            // the false flag is the value this class passes for folders, true being passed for
            // files. The returned result is discarded.
            _mooseContentManagementEventsService.Add(DalnerioEventStatus.EventSuccess,
                DalnerioEventTrigger.UserAction, 1, -1,
                DalnerioFileType.Folder, false, locker);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Moose-only failure report with the same folder payload as CreateFolderSuccess and no tap
        /// event.
        /// </summary>
        public Task CreateFolderAppFailure(Locker locker)
        {
            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseContentManagementEventsService.Add(DalnerioEventStatus.EventAppFailure,
                DalnerioEventTrigger.UserAction, 1, -1,
                DalnerioFileType.Folder, false, locker);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Moose-only attempt report with the same single-folder payload.
        /// </summary>
        public Task CreateFolderAttempt(Locker locker)
        {
            if (locker == null)
            {
                return Task.CompletedTask;
            }

            _mooseContentManagementEventsService.Add(DalnerioEventStatus.EventAttempt,
                DalnerioEventTrigger.UserAction, 1, -1,
                DalnerioFileType.Folder, false, locker);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handled inline rather than through SendMooseEvent because the tap event needs the
        /// category string as well as the Moose type. There is no try/catch, so a failure in the
        /// category lookup faults the returned task.
        /// </summary>
        public async Task OpenFileSuccess(Locker locker, AnalyticsFileStructureItem fileStructureItem)
        {
            if (locker == null || fileStructureItem == null)
            {
                return;
            }

            // Files and folders differ in label, Moose file type and the file/folder flag; both
            // report a count of 1.
            if (fileStructureItem.IsFile)
            {
                // A null or blank extension skips the service and yields the Folder type with an
                // empty category, so such a file is sent to Moose as Folder type while the flag
                // stays true.
                var (mooseFileType, analyticsFileCategory) =
                    await GetAnalyticsFileCategory(fileStructureItem.Extension);

                //Might be empty and have no category defined
                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap, AnalyticsAction.FilePreviewOpenFile,
                    analyticsFileCategory);

                _mooseContentManagementEventsService.Open(DalnerioEventStatus.EventSuccess,
                    DalnerioEventTrigger.UserAction,
                    1, (long) fileStructureItem.Size, mooseFileType, true, locker);
            }
            else
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap,
                    AnalyticsAction.FilePreviewOpenFile, AnalyticsLabel.Folder);

                // A single opened folder reports the item's own Size, whereas folders in a
                // selection are sent with -1.
                _mooseContentManagementEventsService.Open(DalnerioEventStatus.EventSuccess,
                    DalnerioEventTrigger.UserAction, 1, (long) fileStructureItem.Size,
                    DalnerioFileType.Folder, false, locker);
            }
        }

        /// <summary>
        /// Goes through the single-item SendMooseEvent, so no tap event is fired for attempts.
        /// </summary>
        public async Task OpenFileAttempt(Locker locker, AnalyticsFileStructureItem fileStructureItem)
        {
            if (locker == null || fileStructureItem == null)
            {
                return;
            }

            await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Open,
                DalnerioEventStatus.EventAttempt);
        }

        /// <summary>
        /// Same single-item path as the attempt, with the app-failure status.
        /// </summary>
        public async Task OpenFileAppFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem)
        {
            if (locker == null || fileStructureItem == null)
            {
                return;
            }

            await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Open,
                DalnerioEventStatus.EventAppFailure);
        }

        /// <summary>
        /// Same single-item path, with the user-failure status.
        /// </summary>
        public async Task OpenFileUserFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem)
        {
            if (locker == null || fileStructureItem == null)
            {
                return;
            }

            await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Open,
                DalnerioEventStatus.EventUserFailure);
        }

        /// <summary>
        /// Tap event only; the Moose records for adding come later from AddFileAttempt and
        /// AddFileSuccess.
        /// </summary>
        public Task AddFileButtonClick()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap, AnalyticsAction.LockerAddFileTap);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Tap event only, with no label or custom dimension.
        /// </summary>
        public Task ImportFolderButtonClick()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap,
                AnalyticsAction.LockerImportFolderTap);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Copy and move share the LockerCopyTap action; only the label set here separates them.
        /// </summary>
        public Task CopyFileButtonClick()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap, AnalyticsAction.LockerCopyTap,
                AnalyticsLabel.Copy);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same action as CopyFileButtonClick, told apart by the Move label.
        /// </summary>
        public Task MoveFileButtonClick()
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap, AnalyticsAction.LockerCopyTap,
                AnalyticsLabel.Move);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The null check sits outside the try, so a null locker or selection returns before
        /// anything is logged. Files and folders are handled independently, so a selection with
        /// both yields calls for each.
        /// </summary>
        public async Task DeleteFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem)
        {
            if (locker == null || analyticsFileSystem == null)
            {
                return;
            }

            try
            {
                // With no files, the tap event is skipped entirely, so a folders-only deletion
                // produces only the Moose folder event.
                if (analyticsFileSystem.HasFiles())
                {
                    // The same grouped list feeds the tap event and the loop. For example, if it
                    // returns two groups with counts 3 and 1, one tap event and two Moose Delete
                    // calls are made.
                    var fileAnalytics =
                        await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files);
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap,
                        AnalyticsAction.LockerDeleteLocationTap,
                        fileAnalytics);
                    foreach (var fileAnalyticsSplitData in fileAnalytics)
                    {
                        _mooseContentManagementEventsService.Delete(
                            DalnerioEventStatus.EventAttempt,
                            DalnerioEventTrigger.UserAction,
                            fileAnalyticsSplitData.Count, (long) fileAnalyticsSplitData.Size,
                            MooseHelper.GetMooseFileType(fileAnalyticsSplitData.Extension), true, locker);
                    }
                }

                if (analyticsFileSystem.HasFolders())
                {
                    // All selected folders go into one call: five folders give count 5 and size
                    // -1.
                    _mooseContentManagementEventsService.Delete(
                        DalnerioEventStatus.EventAttempt,
                        DalnerioEventTrigger.UserAction,
                        analyticsFileSystem.Folders.Count, -1,
                        DalnerioFileType.Folder, false, locker);
                }
            }
            catch (Exception e)
            {
                _logger.Warning("Sending file import intent to analytics failed", e);
            }
        }

        /// <summary>
        /// Success counterpart of DeleteFileAttempt; it uses the confirm action for the tap event
        /// and the success status for Moose, with otherwise identical steps.
        /// </summary>
        public async Task DeleteFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem)
        {
            if (locker == null || analyticsFileSystem == null)
            {
                return;
            }

            try
            {
                if (analyticsFileSystem.HasFiles())
                {
                    var fileAnalytics =
                        await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files);
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerFolderViewTap,
                        AnalyticsAction.LockerDeleteLocationTapConfirm,
                        fileAnalytics);
                    foreach (var fileAnalyticsSplitData in fileAnalytics)
                    {
                        _mooseContentManagementEventsService.Delete(
                            DalnerioEventStatus.EventSuccess,
                            DalnerioEventTrigger.UserAction,
                            fileAnalyticsSplitData.Count, (long) fileAnalyticsSplitData.Size,
                            MooseHelper.GetMooseFileType(fileAnalyticsSplitData.Extension), true, locker);
                    }
                }

                if (analyticsFileSystem.HasFolders())
                {
                    _mooseContentManagementEventsService.Delete(
                        DalnerioEventStatus.EventSuccess,
                        DalnerioEventTrigger.UserAction,
                        analyticsFileSystem.Folders.Count, -1,
                        DalnerioFileType.Folder, false, locker);
                }
            }
            catch (Exception e)
            {
                _logger.Warning("Sending file import intent to analytics failed", e);
            }
        }

        /// <summary>
        /// Moose always receives Add here whatever fileActionType is. Only the tap event's custom
        /// dimension changes with the action type, so moves or copies reported through this method
        /// count as Moose Add events.
        /// </summary>
        public async Task AddFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem,
            FileActionType fileActionType)
        {
            if (locker == null || analyticsFileSystem == null)
            {
                return;
            }

            try
            {
                if (analyticsFileSystem.HasFiles())
                {
                    // The grouped list is used for both the tap event and the per-group Moose Add
                    // calls, so the service is queried only once.
                    var data = await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files);
                    // Passes the attempt action; for a fileActionType outside Add, Move and Copy,
                    // no tap event is fired, but the Moose loop below still runs.
                    GoogleAnalyticsHandleAddFile(AnalyticsCategory.LockerFolderViewTap, fileActionType, data,
                        AnalyticsAction.LockerAddFile);
                    foreach (var fileAnalyticsSplitData in data)
                    {
                        _mooseContentManagementEventsService.Add(
                            DalnerioEventStatus.EventAttempt,
                            DalnerioEventTrigger.UserAction,
                            fileAnalyticsSplitData.Count, (long) fileAnalyticsSplitData.Size,
                            MooseHelper.GetMooseFileType(fileAnalyticsSplitData.Extension), true, locker);
                    }
                }

                // Folders are reported as one Add call with the folder count and size -1,
                // independent of whether files were present.
                if (analyticsFileSystem.HasFolders())
                {
                    _mooseContentManagementEventsService.Add(
                        DalnerioEventStatus.EventAttempt,
                        DalnerioEventTrigger.UserAction,
                        analyticsFileSystem.Folders.Count, -1,
                        DalnerioFileType.Folder, false, locker);
                }
            }
            catch (Exception e)
            {
                _logger.Warning("Sending file import intent to analytics failed", e);
            }
        }

        /// <summary>
        /// Mirrors AddFileAttempt with the success action and status; the same data list drives
        /// both reports.
        /// </summary>
        public async Task AddFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem,
            FileActionType fileActionType)
        {
            if (locker == null || analyticsFileSystem == null)
            {
                return;
            }

            try
            {
                if (analyticsFileSystem.HasFiles())
                {
                    var data = await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files);
                    GoogleAnalyticsHandleAddFile(AnalyticsCategory.LockerFolderViewTap, fileActionType, data,
                        AnalyticsAction.LockerAddFileSuccess);
                    foreach (var fileAnalyticsSplitData in data)
                    {
                        _mooseContentManagementEventsService.Add(
                            DalnerioEventStatus.EventSuccess,
                            DalnerioEventTrigger.UserAction,
                            fileAnalyticsSplitData.Count, (long) fileAnalyticsSplitData.Size,
                            MooseHelper.GetMooseFileType(fileAnalyticsSplitData.Extension), true, locker);
                    }
                }

                if (analyticsFileSystem.HasFolders())
                {
                    _mooseContentManagementEventsService.Add(
                        DalnerioEventStatus.EventSuccess,
                        DalnerioEventTrigger.UserAction,
                        analyticsFileSystem.Folders.Count, -1,
                        DalnerioFileType.Folder, false, locker);
                }
            }
            catch (Exception e)
            {
                _logger.Warning("Sending file import success to analytics failed", e);
            }
        }

        /// <summary>
        /// Moose-only; the null check is inside the try, so it is covered by the same catch as the
        /// send.
        /// </summary>
        public async Task MoveFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem)
        {
            try
            {
                if (locker == null || analyticsFileSystem == null)
                {
                    return;
                }

                // Selection path: one Move call per file category group plus one for all folders.
                await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.Move,
                    DalnerioEventStatus.EventSuccess);
            }
            catch (Exception e)
            {
                _logger.Warning("Sending file import success to analytics failed", e);
            }
        }

        /// <summary>
        /// Attempt counterpart, with the same grouping and null handling as MoveFileSuccess.
        /// </summary>
        public async Task MoveFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem)
        {
            try
            {
                if (locker == null || analyticsFileSystem == null)
                {
                    return;
                }

                await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.Move,
                    DalnerioEventStatus.EventAttempt);
            }
            catch (Exception e)
            {
                _logger.Warning("Sending file import success to analytics failed", e);
            }
        }

        /// <summary>
        /// A copy is reported to Moose through Add, not a dedicated copy method, so Moose records
        /// copied items as added items.
        /// </summary>
        public async Task CopyFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem)
        {
            try
            {
                if (locker == null || analyticsFileSystem == null)
                {
                    return;
                }

                // Each file category group and the folder total become separate Add calls with the
                // success status.
                await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.Add,
                    DalnerioEventStatus.EventSuccess);
            }
            catch (Exception e)
            {
                _logger.Warning("Sending file import success to analytics failed", e);
            }
        }

        /// <summary>
        /// Attempt counterpart of CopyFileSuccess, also sent through Add.
        /// </summary>
        public async Task CopyFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem)
        {
            try
            {
                if (locker == null || analyticsFileSystem == null)
                {
                    return;
                }

                await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.Add,
                    DalnerioEventStatus.EventAttempt);
            }
            catch (Exception e)
            {
                _logger.Warning("Sending file import success to analytics failed", e);
            }
        }

        /// <summary>
        /// Single-item path with no try/catch; an exception from the category lookup or the Rename
        /// call faults the returned task.
        /// </summary>
        public async Task RenameFileSuccess(Locker locker, AnalyticsFileStructureItem fileStructureItem)
        {
            if (locker == null || fileStructureItem == null)
            {
                return;
            }

            await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Rename,
                DalnerioEventStatus.EventSuccess);
        }

        /// <summary>
        /// Same single-item Rename path, with the user-failure status.
        /// </summary>
        public async Task RenameFileUserFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem)
        {
            if (locker == null || fileStructureItem == null)
            {
                return;
            }

            await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Rename,
                DalnerioEventStatus.EventUserFailure);
        }

        /// <summary>
        /// Same single-item Rename path, with the app-failure status.
        /// </summary>
        public async Task RenameFileAppFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem)
        {
            if (locker == null || fileStructureItem == null)
            {
                return;
            }

            await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Rename,
                DalnerioEventStatus.EventAppFailure);
        }

        /// <summary>
        /// Same single-item Rename path, with the attempt status.
        /// </summary>
        public async Task RenameFileAttempt(Locker locker, AnalyticsFileStructureItem fileStructureItem)
        {
            if (locker == null || fileStructureItem == null)
            {
                return;
            }

            await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Rename,
                DalnerioEventStatus.EventAttempt);
        }

        /// <summary>
        /// Reports one item as a single delegate call with count 1 and the item's Size cast to
        /// long, for files and folders alike. fileStructureItem is dereferenced without a check, so
        /// callers must filter out null first, as every public caller here does. The delegate's
        /// result is discarded.
        /// </summary>
        private async Task SendMooseEvent(Locker locker, AnalyticsFileStructureItem fileStructureItem,
            Func<DalnerioEventStatus, DalnerioEventTrigger, int, long, DalnerioFileType, bool, Locker, AnalyticsAppResult>
                mooseFunction, DalnerioEventStatus eventStatus)
        {
            if (fileStructureItem.IsFile)
            {
                // Keeps only the Moose type from the lookup; a blank extension gives the Folder
                // type while the flag passed stays true.
                var (mooseFileCategory, _) = await GetAnalyticsFileCategory(fileStructureItem.Extension);

                mooseFunction.Invoke(eventStatus,
                    DalnerioEventTrigger.UserAction,
                    1,
                    (long) fileStructureItem.Size,
                    mooseFileCategory,
                    true, locker);
            }
            else
            {
                mooseFunction.Invoke(eventStatus,
                    DalnerioEventTrigger.UserAction,
                    1,
                    (long) fileStructureItem.Size,
                    DalnerioFileType.Folder,
                    false, locker);
            }
        }

        /// <summary>
        /// Reports a whole selection: each category group from the file analytics service becomes
        /// one call, and all folders together become one more. For example, files in two groups
        /// plus three folders give three calls, the last with count 3 and size -1. A selection with
        /// neither files nor folders makes no calls. The caller must pass a non-null selection.
        /// </summary>
        private async Task SendMooseEvent(Locker locker, AnalyticsFileSystem analyticsFileSystem,
            Func<DalnerioEventStatus, DalnerioEventTrigger, int, long, DalnerioFileType, bool, Locker, AnalyticsAppResult>
                mooseFunction, DalnerioEventStatus eventStatus)
        {
            if (analyticsFileSystem.HasFiles())
            {
                var analyticsFileData =
                    await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files);

                foreach (var data in analyticsFileData)
                {
                    // Here the Moose type comes from each group's Extension, not from a category
                    // lookup as in the single-item path.
                    mooseFunction.Invoke(eventStatus,
                        DalnerioEventTrigger.UserAction,
                        data.Count,
                        (long) data.Size,
                        MooseHelper.GetMooseFileType(data.Extension),
                        true, locker);
                }
            }

            if (analyticsFileSystem.HasFolders())
            {
                mooseFunction.Invoke(eventStatus,
                    DalnerioEventTrigger.UserAction,
                    analyticsFileSystem.Folders.Count,
                    -1,
                    DalnerioFileType.Folder, false, locker);
            }
        }

        /// <summary>
        /// Maps the action type to the custom dimension the tap event needs; any value without a
        /// case returns without firing anything.
        /// </summary>
        private void GoogleAnalyticsHandleAddFile(AnalyticsCategory category, FileActionType fileActionType,
            List<AnalyticsFileData> data, AnalyticsAction analyticsAction)
        {
            AnalyticsCustomDim analyticsCustomDim;

            switch (fileActionType)
            {
                case FileActionType.Add:
                    analyticsCustomDim = AnalyticsCustomDim.AddFile;
                    break;
                case FileActionType.Move:
                    analyticsCustomDim = AnalyticsCustomDim.MoveFile;
                    break;
                case FileActionType.Copy:
                    analyticsCustomDim = AnalyticsCustomDim.CopyFile;
                    break;
                default:
                    return;
            }

            // The grouped file data is attached so the tap event carries the per-category
            // breakdown.
            AnalyticsTriggers.FireEvent(category, analyticsAction, analyticsCustomDim, data);
        }

        /// <summary>
        /// Resolves a single extension to its category through the service, then maps that category
        /// string, not the extension, to a Moose type.
        /// </summary>
        private async Task<(DalnerioFileType mooseFileType, string fileCategory)>
            GetAnalyticsFileCategory(string fileExtension)
        {
            // Null, empty or whitespace-only extensions skip the service call entirely.
            if (!string.IsNullOrWhiteSpace(fileExtension))
            {
                var fileCategory = await _fileAnalyticsService.GetFileCategory(fileExtension);

                return (MooseHelper.GetMooseFileType(fileCategory), fileCategory);
            }

            // The Folder type is the fallback here, and the empty category is passed on unchanged
            // to the tap event in OpenFileSuccess.
            return (DalnerioFileType.Folder, string.Empty);
        }
    }
}
