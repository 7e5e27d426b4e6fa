/*
 * Applies per-file sync progress reported over gRPC to the matching items in the files index. Both
 * update calls ignore the progress value and do nothing when the locker id is unknown or the index
 * has no root path; otherwise each file goes through TryHandleSingleFileSyncStatus. That method
 * resolves the local path and finds the index item by path, or else by cloud id. It then updates
 * the item's icon, missing cloud id and error text, and its sync status when that differs. A
 * folder's status depends on whether any file sits below it in the index, on the locker's
 * encryption state and on its offload setting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Data.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Services.Index.Contracts;
using EvriLix.SystemBase;

namespace EvriLix.Services.Index.Services;

public class FileSyncStatusService :IFileSyncStatusService, ICloudFileSyncProgressGrpcService, IGrpcService<ICloudFileSyncProgressGrpcService>
{
    private readonly ILockerManager _lockerManager;
    private readonly IFilesIndex    _filesIndex;
    private readonly IUserSettingsManager _userSettingsManager;

    public FileSyncStatusService(ILockerManager lockerManager, IFilesIndex filesIndex, IUserSettingsManager userSettingsManager)
    {
        _userSettingsManager = userSettingsManager;
        _lockerManager = lockerManager;
        _filesIndex = filesIndex;
    }

    public Task UpdateSingleFileSyncStatus(Guid lockerId, double progress, NLCloudFile file) {
        if (_lockerManager.FindLocker(lockerId) is null || _filesIndex.RootPath is null) {
            return Task.CompletedTask;
        }

        string rootFolder = _filesIndex.RootPath;
        TryHandleSingleFileSyncStatus(file, rootFolder);
        
        return Task.CompletedTask;

    }

    public Task UpdateMultipleFilesSyncStatus(Guid lockerId, double progress, NLCloudFile[] files)
    {
        if (_lockerManager.FindLocker(lockerId) is null || _filesIndex.RootPath is null)
        {
            return Task.CompletedTask;
        }
        
        string rootFolder = _filesIndex.RootPath;
        foreach (NLCloudFile file in files)
        {
            TryHandleSingleFileSyncStatus(file, rootFolder);
        }
        
        return Task.CompletedTask;
    }

    public bool TryHandleSingleFileSyncStatus(ICloudFile cloudFile, string rootFolder)
    {
        // Using specific file path if it has problem with calculating it
        string filePath = GetFilePath(cloudFile, rootFolder);
        // A file reported as synced but absent at its local path is treated as offloaded; both the
        // code and the status are changed on the cloud file itself before the comparison below.
        if (cloudFile.StatusCode == SyncStatus.Synced && !cloudFile.Exists(filePath))
        {
            cloudFile.StatusCode = SyncStatus.Offloaded;
            cloudFile.Status     = FileStatus.Offloaded;
        }

        // MelranexDrive can return an empty file path, so we will first try to get a file by normal path and if it failed we will try to get it by its id
        if (!_filesIndex.GetItem(filePath, out FileExplorerItem localFile) && Guid.TryParse(cloudFile.Id, out Guid parsedId))
        {
            _filesIndex.GetItemById(parsedId, out localFile);
        }

        // Files not present in the index are left alone, and the caller learns this from the false
        // result.
        if (localFile is null)
        {
            return false;
        }
        
        if (cloudFile.IconBase64 is not null)
        {
            localFile.SetIconBytes(Convert.FromBase64String(cloudFile.IconBase64));
        }

        UpdateMissingCloudId(cloudFile, localFile);

        // Error text is refreshed before the equality check, so it updates even when the status
        // has not changed.
        HandleSyncError(localFile, cloudFile);
            
        if (localFile.SyncStatus == cloudFile.Status)
        {
            return true;
        }
        
        HandleSyncStatus(localFile, cloudFile);
        // The item size is filled in only after a status change.
        localFile.SetItemSizeIfUnset();

        return true;
    }

    private void UpdateMissingCloudId(ICloudFile cloudFile, FileExplorerItem item)
    {
        // An existing cloud id is never replaced, and an id that is not a Guid is ignored.
        if (!item.CloudId.IsEmpty() || !Guid.TryParse(cloudFile.Id, out var itemCloudId))
        {
            return;
        }

        item.SetCloudId(itemCloudId);
    }
    

    public string GetFilePath(ICloudFile cloudFile, string rootFolder) {
        // Without a path, the name is taken as relative to the root, with forward slashes turned
        // into the platform separator: root C:\L and name a/b.txt give C:\L\a\b.txt on Windows.
        if (string.IsNullOrWhiteSpace(cloudFile.Path))
        {
            return IO.PathCombine(rootFolder, cloudFile.Name.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar));
        }

        return cloudFile.Path;
    }
    
    private static void HandleSyncError(FileExplorerItem item, ICloudFile cloudFile)
    {
        // Any status code other than Synced or Offloaded counts as an error. Folders get a generic
        // localized folder error. Files get the cloud error message, or an empty string when none
        // is given, and an empty string later counts as no error.
        if (cloudFile.StatusCode is not SyncStatus.Synced and not SyncStatus.Offloaded)
        {
            item.SyncError = item.Item.IsContainer ? Data.Languages.Strings.CloudErrorFolder : cloudFile.Error?.Message ?? string.Empty;
        }
        else
        {
            item.SyncError = string.Empty;
        }
    }

    private void HandleSyncStatus(FileExplorerItem item, ICloudFile cloudFile)
    {
        if (!item.Item.IsContainer)
        {
            // A file with error text shows Error; otherwise it takes the cloud status.
            item.SyncStatus =  string.IsNullOrWhiteSpace(item.SyncError) ? cloudFile.Status : FileStatus.Error;
        }
        else if (!_filesIndex.Files.Any(f => f.Key.StartsWith(item.Item.Path + System.IO.Path.DirectorySeparatorChar) && !f.Value.IsFolder))
        {
            item.SyncStatus = GetNewFolderStatus();
        }
    }

    private FileStatus GetNewFolderStatus()
    {
        // Encryption takes precedence; otherwise the locker's offload-new-files setting chooses
        // Offloaded over Syncing.
        if (_filesIndex.Locker.SyncStatus == LockerStatus.EncryptionRequired)
        {
            return FileStatus.Encryption;
        }

        return _userSettingsManager.GetLockerSettings(_filesIndex.Locker.LockerId).OffloadNewFiles ? FileStatus.Offloaded : FileStatus.Syncing;
    }
}
