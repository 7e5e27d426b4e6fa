/*
 * Turns file and folder actions inside a cloud locker into analytics events on two channels:
 * general category, action and label events through the static AnalyticsTriggers.FireEvent, and
 * per-locker Moose content-management events through the injected
 * IMooseContentManagementEventsService. Methods that take an AnalyticsFileSystem pass its files to
 * the file analytics service, which returns entries that each carry a count, size and extension.
 * They send one Moose event per entry, then one more event for all folders together. Methods that
 * take a single AnalyticsFileStructureItem send one Moose event and look up a file's type from its
 * extension. The two private SendMooseEvent overloads hold these two patterns, and each public
 * method picks the Moose method and the status, so the class keeps no state beyond its three
 * injected dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.ContentManagement;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Analytics.Services.Topics.FileSystem.Cloud;

/// <summary>
/// Each public method returns a Task, even when the work is synchronous, so the class matches the
/// async shape of the interface it implements; the synchronous ones return Task.CompletedTask.
/// </summary>
public class CloudFileEventsService : IGrpcService<ICloudFileEventsService>, ICloudFileEventsService
{
    private readonly IMelranexLogger _logger;
    /// <summary>
    /// Receives every Moose event. Each of its methods used here takes status, trigger, count,
    /// size, file type, an is-file flag and the locker, and returns an AnalyticsAppResult that this
    /// class ignores.
    /// </summary>
    private readonly IMooseContentManagementEventsService _mooseContentManagementEventsService;
    /// <summary>
    /// Splits file lists into entries, each with a count, size and extension, and maps an extension
    /// to a category string.
    /// </summary>
    private readonly IFileAnalyticsService _fileAnalyticsService;

    public CloudFileEventsService(IMooseContentManagementEventsService mooseContentManagementEventsService, IFileAnalyticsService fileAnalyticsService, IMelranexLogger logger)
    {
        _mooseContentManagementEventsService = mooseContentManagementEventsService;
        _fileAnalyticsService = fileAnalyticsService;
        _logger = logger;
    }

    /// <summary>
    /// Fires the general event before the null check, so an export with a null locker or file
    /// system is still counted on the general channel but gets no Moose event. The Original and
    /// Copy variants send the same Moose event; they differ only in the general-event label.
    /// </summary>
    public async Task ExportDecryptedOriginalAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem, AnalyticsCustomDim customDimension)
    {
        // Any exception from the analytics calls is logged as a warning and not rethrown, so a
        // failure here never breaks the export itself.
        try
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.ExportDecrypted, AnalyticsLabel.Original, customDimension);

            if (locker is null || analyticsFileSystem is null)
            {
                return;
            }

            await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.ExportDecrypted, DalnerioEventStatus.DalnerioEventStatusAttempt);
        }
        catch (Exception e)
        {
            _logger.Warning("Sending export decryped attempt to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    /// <summary>
    /// Identical to the Original variant except for the Copy label passed to the general event.
    /// </summary>
    public async Task ExportDecryptedCopyAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem, AnalyticsCustomDim customDimension)
    {
        try
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.ExportDecrypted, AnalyticsLabel.Copy, customDimension);

            if (locker is null || analyticsFileSystem is null)
            {
                return;
            }

            await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.ExportDecrypted, DalnerioEventStatus.DalnerioEventStatusAttempt);
        }
        catch (Exception e)
        {
            _logger.Warning("Sending export decryped attempt to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    /// <summary>
    /// Success is split across two calls. This one records only the general event and needs no
    /// locker. The matching ...SuccessFiles method sends only the Moose events for the exported
    /// files.
    /// </summary>
    public Task ExportDecryptedOriginalSuccess(AnalyticsCustomDim customDimension)
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.ExportDecryptedSuccess, AnalyticsLabel.Original, customDimension);

        return Task.CompletedTask;
    }

    public Task ExportDecryptedCopySuccess(AnalyticsCustomDim customDimension)
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.ExportDecryptedSuccess, AnalyticsLabel.Copy, customDimension);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The Moose-only counterpart of ExportDecryptedOriginalSuccess. It sends nothing when the
    /// locker or file system is null.
    /// </summary>
    public async Task ExportDecryptedOriginalSuccessFiles(Locker locker, AnalyticsFileSystem analyticsFileSystem)
    {
        try
        {
            if (locker is null || analyticsFileSystem is null)
            {
                return;
            }

            await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.ExportDecrypted, DalnerioEventStatus.DalnerioEventStatusSuccess);
        }
        catch (Exception e)
        {
            _logger.Warning("Sending export decrypted success to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    public async Task ExportDecryptedCopySuccessFiles(Locker locker, AnalyticsFileSystem analyticsFileSystem)
    {
        try
        {
            if (locker is null || analyticsFileSystem is null)
            {
                return;
            }

            await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.ExportDecrypted, DalnerioEventStatus.DalnerioEventStatusSuccess);
        }
        catch (Exception e)
        {
            _logger.Warning("Sending export decrypted success to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    /// <summary>
    /// Fires the general Create event even when the locker is null, unlike the AppFailure and
    /// Attempt variants below, which send nothing without a locker.
    /// </summary>
    public Task CreateFolderSuccess(Locker locker)
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.Create);

        if (locker is null)
        {
            return Task.CompletedTask;
        }

        // A new folder is reported as count 1 and size -1, with an unknown file type and the
        // is-file flag false. The same size, type and flag are used wherever the class reports
        // folders with no known size.
        _mooseContentManagementEventsService.Add(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerManual, 1, -1, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);

        return Task.CompletedTask;
    }

    public Task CreateFolderAppFailure(Locker locker)
    {
        if (locker is null)
        {
            return Task.CompletedTask;
        }

        _mooseContentManagementEventsService.Add(DalnerioEventStatus.DalnerioEventStatusAppFailure, DalnerioEventTrigger.DalnerioEventTriggerManual, 1, -1, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);

        return Task.CompletedTask;
    }

    public Task CreateFolderAttempt(Locker locker)
    {
        if (locker is null)
        {
            return Task.CompletedTask;
        }

        _mooseContentManagementEventsService.Add(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerManual, 1, -1, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Works like the item overload of SendMooseEvent, but it also fires a general Open event.
    /// Files are labelled with their category name and folders with the Folder label. There is no
    /// try/catch here, so an exception from the category lookup reaches the caller.
    /// </summary>
    public async Task OpenFileSuccess(Locker locker, AnalyticsFileStructureItem fileStructureItem)
    {
        if (locker is null || fileStructureItem is null)
        {
            return;
        }

        if (fileStructureItem.IsFile)
        {
            // For an item with a blank extension, GetAnalyticsFileCategory returns the unknown
            // type and an empty category name, so the general event then carries an empty label.
            var (dalnerioFileType, categoryName) = await GetAnalyticsFileCategory(fileStructureItem.Extension);

            AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.Open, categoryName);
            _mooseContentManagementEventsService.Open(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerManual, 1, (long) fileStructureItem.Size, dalnerioFileType, true, locker);

            return;
        }

        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.Open, AnalyticsLabel.Folder);
        // A folder keeps its own Size here, not -1, because a single structure item carries a
        // size.
        _mooseContentManagementEventsService.Open(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerManual, 1, (long) fileStructureItem.Size, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);
    }

    /// <summary>
    /// The Attempt, AppFailure and UserFailure variants differ only in the status they pass to the
    /// item overload of SendMooseEvent, and none of them fires a general event.
    /// </summary>
    public async Task OpenFileAttempt(Locker locker, AnalyticsFileStructureItem fileStructureItem)
    {
        if (locker is null || fileStructureItem is null)
        {
            return;
        }

        await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Open, DalnerioEventStatus.DalnerioEventStatusAttempt);
    }

    public async Task OpenFileAppFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem)
    {
        if (locker is null || fileStructureItem is null)
        {
            return;
        }

        await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Open, DalnerioEventStatus.DalnerioEventStatusAppFailure);
    }

    public async Task OpenFileUserFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem)
    {
        if (locker is null || fileStructureItem is null)
        {
            return;
        }

        await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Open, DalnerioEventStatus.DalnerioEventStatusUserFailure);
    }

    public Task AddFileButtonClick()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.AddFileDialog);

        return Task.CompletedTask;
    }

    public Task ImportFolderButtonClick()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.ImportFolder);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Copy and move button clicks share the CopyOut action and differ only in their label.
    /// </summary>
    public Task CopyFileButtonClick()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.CopyOut, AnalyticsLabel.ButtonClick);

        return Task.CompletedTask;
    }

    public Task MoveFileButtonClick()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.CopyOut, AnalyticsLabel.MoveButtonClick);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Both sync-setting conversions use the FullyCloud custom dimension. Only the label shows
    /// which target the user chose.
    /// </summary>
    public Task ConvertSyncSettingsToCloudAndLocally()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.ConvertSyncSettings, AnalyticsLabel.LocalAndCloud, AnalyticsCustomDim.FullyCloud);

        return Task.CompletedTask;
    }

    public Task ConvertSyncSettingsToCloudOnly()
    {
        AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.ConvertSyncSettings, AnalyticsLabel.CloudOnly, AnalyticsCustomDim.FullyCloud);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The null check sits outside the try block, so it returns early and logs nothing for a
    /// missing locker or file system.
    /// </summary>
    public async Task DeleteFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem)
    {
        if (locker is null || analyticsFileSystem is null)
        {
            return;
        }

        try
        {
            if (analyticsFileSystem.HasFiles())
            {
                // The null-forgiving operator relies on HasFiles() having confirmed that Files is
                // set.
                var analyticFiles = await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files!);

                // The general event receives the whole entry list at once, while the Moose service
                // gets one Delete call per entry. With entries of 3 files / 12 bytes and 1 file /
                // 5 bytes, that is two Moose calls with counts 3 and 1.
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.DeleteFile, analyticFiles);

                foreach (var analyticFile in analyticFiles)
                {
                    _mooseContentManagementEventsService.Delete(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticFile.Count, (long) analyticFile.Size, analyticFile.Extension.GetMooseFileType(), true, locker);
                }
            }

            if (analyticsFileSystem.HasFolders())
            {
                // All folders go out in a single event whose count is the number of folders, with
                // size -1. Deleting 4 folders gives one call with count 4.
                _mooseContentManagementEventsService.Delete(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticsFileSystem.Folders!.Count, -1, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);
            }
        }
        catch (Exception e)
        {
            _logger.Warning("Sending file import intent to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    /// <summary>
    /// Same as DeleteFileAttempt, but it uses the DeleteFileSuccess general action and the Success
    /// Moose status.
    /// </summary>
    public async Task DeleteFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem)
    {
        if (locker is null || analyticsFileSystem is null)
        {
            return;
        }

        try
        {
            if (analyticsFileSystem.HasFiles())
            {
                var analyticFiles = await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files!);

                AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.DeleteFileSuccess, analyticFiles);

                foreach (var analyticsFileData in analyticFiles)
                {
                    _mooseContentManagementEventsService.Delete(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticsFileData.Count, (long) analyticsFileData.Size, analyticsFileData.Extension.GetMooseFileType(), true, locker);
                }
            }

            if (analyticsFileSystem.HasFolders())
            {
                _mooseContentManagementEventsService.Delete(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticsFileSystem.Folders!.Count, -1, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);
            }
        }
        catch (Exception e)
        {
            _logger.Warning("Sending file import intent to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    /// <summary>
    /// fileActionType only affects the general event, through GoogleAnalyticsHandleAddFile. The
    /// Moose Add events are sent for every action type.
    /// </summary>
    public async Task AddFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem, FileActionType fileActionType)
    {
        if (locker is null || analyticsFileSystem is null)
        {
            return;
        }

        try
        {
            if (analyticsFileSystem.HasFiles())
            {
                var analyticsFileData = await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files!);

                // For an action type with no mapped custom dimension, no general event fires, but
                // the loop below still sends the Moose events.
                GoogleAnalyticsHandleAddFile(AnalyticsCategory.Files, fileActionType, analyticsFileData, AnalyticsAction.AddFile);

                foreach (var analyticFile in analyticsFileData)
                {
                    _mooseContentManagementEventsService.Add(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticFile.Count, (long) analyticFile.Size, analyticFile.Extension.GetMooseFileType(), true, locker);
                }
            }

            if (analyticsFileSystem.HasFolders())
            {
                _mooseContentManagementEventsService.Add(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticsFileSystem.Folders!.Count, -1, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);
            }
        }
        catch (Exception e)
        {
            _logger.Warning("Sending file import intent to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    /// <summary>
    /// Unlike AddFileAttempt, this method first counts sync-ignore pattern matches among the added
    /// files and only then builds the category split.
    /// </summary>
    public async Task AddFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem, FileActionType fileActionType)
    {
        if (locker is null || analyticsFileSystem is null)
        {
            return;
        }

        try
        {
            if (analyticsFileSystem.HasFiles())
            {
                // ToArray hands the matcher its own array, built from the enumeration of Files at
                // this moment.
                SyncIgnoreFileAdd(analyticsFileSystem.Files!.ToArray());

                var files = analyticsFileSystem.Files!;
                var analyticsFileData = await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(files);

                GoogleAnalyticsHandleAddFile(AnalyticsCategory.Files, fileActionType, analyticsFileData, AnalyticsAction.AddFileSuccess);

                foreach (var analyticsFile in analyticsFileData)
                {
                    _mooseContentManagementEventsService.Add(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticsFile.Count, (long) analyticsFile.Size, analyticsFile.Extension.GetMooseFileType(), true, locker);
                }
            }

            if (analyticsFileSystem.HasFolders())
            {
                _mooseContentManagementEventsService.Add(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticsFileSystem.Folders!.Count, -1, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);
            }
        }
        catch (Exception e)
        {
            _logger.Warning("Sending file import success to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    /// <summary>
    /// Move and copy methods only pick the Moose method and the status. A null input makes them
    /// return without logging, and other failures are logged as warnings.
    /// </summary>
    public async Task MoveFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem)
    {
        try
        {
            if (locker is null || analyticsFileSystem is null)
            {
                return;
            }

            await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.Move, DalnerioEventStatus.DalnerioEventStatusSuccess);
        }
        catch (Exception e)
        {
            _logger.Warning("Sending file import success to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    public async Task MoveFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem)
    {
        try
        {
            if (locker is null || analyticsFileSystem is null)
            {
                return;
            }

            await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.Move, DalnerioEventStatus.DalnerioEventStatusAttempt);
        }
        catch (Exception e)
        {
            _logger.Warning("Sending file import success to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    public async Task CopyFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem)
    {
        try
        {
            if (locker is null || analyticsFileSystem is null)
            {
                return;
            }

            // Copies are sent through the Moose Add method, so in that channel a copied file
            // counts as an added file.
            await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.Add, DalnerioEventStatus.DalnerioEventStatusSuccess);
        }
        catch (Exception e)
        {
            _logger.Warning("Sending file import success to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    public async Task CopyFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem)
    {
        try
        {
            if (locker is null || analyticsFileSystem is null)
            {
                return;
            }

            await SendMooseEvent(locker, analyticsFileSystem, _mooseContentManagementEventsService.Add, DalnerioEventStatus.DalnerioEventStatusAttempt);
        }
        catch (Exception e)
        {
            _logger.Warning("Sending file import success to analytics failed", e, MelranexLoggerScope.Cloud);
        }
    }

    /// <summary>
    /// The rename variants differ only in status. Each sends a single Rename event for one item and
    /// has no try/catch, so exceptions reach the caller.
    /// </summary>
    public async Task RenameFileSuccess(Locker locker, AnalyticsFileStructureItem fileStructureItem)
    {
        if (locker is null || fileStructureItem is null)
        {
            return;
        }

        await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Rename, DalnerioEventStatus.DalnerioEventStatusSuccess);
    }

    public async Task RenameFileAppFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem)
    {
        if (locker is null || fileStructureItem is null)
        {
            return;
        }

        await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Rename, DalnerioEventStatus.DalnerioEventStatusAppFailure);
    }

    public async Task RenameFileUserFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem)
    {
        if (locker is null || fileStructureItem is null)
        {
            return;
        }

        await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Rename, DalnerioEventStatus.DalnerioEventStatusUserFailure);
    }

    public async Task RenameFileAttempt(Locker locker, AnalyticsFileStructureItem fileStructureItem)
    {
        if (locker is null || fileStructureItem is null)
        {
            return;
        }

        await SendMooseEvent(locker, fileStructureItem, _mooseContentManagementEventsService.Rename, DalnerioEventStatus.DalnerioEventStatusAttempt);
    }

    /// <summary>
    /// Sends one Moose event with count 1 for a single item. For a file it resolves the type from
    /// the extension and sets the flag true; for a folder it uses the unknown type and false. The
    /// item's own Size is used in both cases.
    /// </summary>
    private async Task SendMooseEvent(Locker locker, AnalyticsFileStructureItem fileStructureItem, Func<DalnerioEventStatus, DalnerioEventTrigger, int, long, DalnerioFileType, bool, Locker, AnalyticsAppResult> mooseFunction, DalnerioEventStatus eventStatus)
    {
        if (fileStructureItem.IsFile)
        {
            // The category name is discarded, because only the general channel uses it and this
            // helper sends Moose events only.
            var (dalnerioFileType, _) = await GetAnalyticsFileCategory(fileStructureItem.Extension);

            mooseFunction.Invoke(eventStatus, DalnerioEventTrigger.DalnerioEventTriggerManual, 1, (long) fileStructureItem.Size, dalnerioFileType, true, locker);
        }
        else
        {
            mooseFunction.Invoke(eventStatus, DalnerioEventTrigger.DalnerioEventTriggerManual, 1, (long) fileStructureItem.Size, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);
        }
    }

    /// <summary>
    /// Sends one event per entry returned by the category split, then one event for all folders
    /// with size -1. A file system holding only folders skips the first step, and one with neither
    /// sends nothing.
    /// </summary>
    private async Task SendMooseEvent(Locker locker, AnalyticsFileSystem analyticsFileSystem, Func<DalnerioEventStatus, DalnerioEventTrigger, int, long, DalnerioFileType, bool, Locker, AnalyticsAppResult> mooseFunction, DalnerioEventStatus eventStatus)
    {
        if (analyticsFileSystem.HasFiles())
        {
            var analyticFiles = await _fileAnalyticsService.GetFileAnalyticsSplitByCategory(analyticsFileSystem.Files!);

            foreach (var analyticFile in analyticFiles)
            {
                mooseFunction.Invoke(eventStatus, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticFile.Count, (long) analyticFile.Size, analyticFile.Extension.GetMooseFileType(), true, locker);
            }
        }

        if (analyticsFileSystem.HasFolders())
        {
            mooseFunction.Invoke(eventStatus, DalnerioEventTrigger.DalnerioEventTriggerManual, analyticsFileSystem.Folders!.Count, -1, DalnerioFileType.DalnerioFileTypeUnknown, false, locker);
        }
    }

    /// <summary>
    /// Fires one general SyncIgnore event per matching pattern, with the pattern string as label
    /// and the number of matching files as value, cast to ulong.
    /// </summary>
    private void SyncIgnoreFileAdd(AnalyticsFile[] files)
    {
        var events = CreateSyncIgnoreFileEvents(files);

        // With no matches it returns early, so no SyncIgnore event is sent.
        if (events.Count == 0)
        {
            return;
        }

        foreach (var pair in events)
        {
            AnalyticsTriggers.FireEvent(AnalyticsCategory.Files, AnalyticsAction.SyncIgnore, pair.Key, (ulong) pair.Value);
        }
    }

    /// <summary>
    /// Returns a map from each pattern in SyncIgnoreRegexList to the number of file names it
    /// matched. A name that matches two patterns is counted under both, and patterns with no match
    /// get no key.
    /// </summary>
    private IDictionary<string, int> CreateSyncIgnoreFileEvents(AnalyticsFile[] files)
    {
        var events = new Dictionary<string, int>();

        foreach (var file in files)
        {
            foreach (var regex in EvriLix.Data.Defaults.Constants.SyncIgnoreRegexList)
            {
                // Regex.IsMatch treats the list entry as a regular expression and matches it
                // against the file name alone.
                if (System.Text.RegularExpressions.Regex.IsMatch(file.Name, regex))
                {
                    // TryGetValue sets count to 0 for a pattern not yet seen, so the first match
                    // stores 1. If a pattern matches two of three names, it ends with 2.
                    events.TryGetValue(regex, out var count);
                    events[regex] = count + 1;
                }
            }
        }

        return events;
    }

    /// <summary>
    /// Maps Manual, Drag and BackupCleanup to their custom dimensions and fires one general event
    /// with the whole entry list. Any other action type maps to null and fires nothing.
    /// </summary>
    private void GoogleAnalyticsHandleAddFile(AnalyticsCategory category, FileActionType fileActionType, List<AnalyticsFileData> data, AnalyticsAction analyticsAction)
    {
        AnalyticsCustomDim? analyticsCustomDim = fileActionType switch
        {
            FileActionType.Manual        => AnalyticsCustomDim.AddFileManually,
            FileActionType.Drag          => AnalyticsCustomDim.AddFileDragandDrop,
            FileActionType.BackupCleanup => AnalyticsCustomDim.AddFileBackupCleanuponExit,
            _                            => null
        };

        if (analyticsCustomDim is null)
        {
            return;
        }

        AnalyticsTriggers.FireEvent(category, analyticsAction, analyticsCustomDim, data);
    }

    /// <summary>
    /// Returns the Moose file type and the category name for an extension. A null, empty or
    /// whitespace extension skips the service call and yields the unknown type with an empty
    /// string.
    /// </summary>
    private async Task<(DalnerioFileType mooseFileType, string analyticsFileCategory)> GetAnalyticsFileCategory(string fileExtension)
    {
        if (!string.IsNullOrWhiteSpace(fileExtension))
        {
            var fileCategory = await _fileAnalyticsService.GetFileCategory(fileExtension);
            // The Moose type comes from GetMooseFileType on the category string, not on the raw
            // extension, so two extensions in the same category map to the same Moose type.
            return (fileCategory.GetMooseFileType(), fileCategory);
        }

        return (DalnerioFileType.DalnerioFileTypeUnknown, string.Empty);
    }
}
