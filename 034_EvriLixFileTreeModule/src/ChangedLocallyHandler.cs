/*
 * Reconciles an item flagged as changed locally by marking it in sync, refreshing its placeholder
 * from the tree node, or requesting an upload. Directories are marked in sync right away. Files
 * missing from cloud storage are either only counted, when dehydrated, or set out of sync and
 * queued for upload; in both cases their URL is dropped from the cleaner's per-locker set. Other
 * dehydrated files get fresh placeholder metadata. Hydrated files are hashed and compared, and end
 * with either a placeholder update or an upload.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class ChangedLocallyHandler : BaseReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IPathHashConverter _pathHashConverter;
    /// <summary>
    /// Its LockersWithoutContent map is keyed by locker id, and this handler removes URLs from the
    /// entries it holds.
    /// </summary>
    private readonly ICloudStorageCleaner _cloudStorageCleaner;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ILogger<ChangedLocallyHandler> _logger;

    public ChangedLocallyHandler(
        ReconciledFileInfo info,
        ICloudFilterApi cloudFilterApi,
        IFileOperationWrapper fileOperationWrapper,
        IPathHashConverter pathHashConverter,
        ICloudStorageCleaner cloudStorageCleaner,
        ICloudStorageService cloudStorageService,
        ILogger<ChangedLocallyHandler> logger)
        : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
        _pathHashConverter = pathHashConverter;
        _cloudStorageService = cloudStorageService;
        _cloudStorageCleaner = cloudStorageCleaner;
        _logger = logger;
    }

    public override ReconcilerAction Action => ReconcilerAction.ChangedLocally;

    /// <summary>
    /// Returns at most one UploadFile request for the path and no other operations; the shared
    /// reconciliationState counters change only in the missing-from-cloud-storage branch.
    /// </summary>
    public override async Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // Empty Directory - just mark as insync
        if (_fileOperationWrapper.DirectoryExists(path))
        {
            _cloudFilterApi.SetInSyncState(path, true);
            return new ReconcilerHandlerResult()
            {
                OperationRequests = []
            };
        }

        // Any path that is not a directory is treated as a file node, so a Node of another type
        // would make this cast throw.
        var file = (FileTreeFile)Node!;
        var fileChecksum = file.Checksum;
        var attributes = _fileOperationWrapper.GetAttributes(path);
        // The Offline bit marks a placeholder whose content is not stored locally.
        var isDehydrated = (attributes & FileAttributesEx.Offline) != 0;

        if (IsMissingFromCloudStorage)
        {
            // With no local bytes and no cloud copy there is nothing to upload, so the file is
            // only logged, counted and removed from the cleaner's set.
            if (isDehydrated)
            {
                _logger.LogWarning(
                    "File `{Path}` with id `{NodeId}` in locker `{LockerId}` is dehydrated and is not in CS under `{Url}`",
                    _pathHashConverter.GetHashedPath(path), Node?.Id, Node?.LockerId, file.Url);

                reconciliationState.DehydratedWithoutContent++;
                // TryGetValue skips lockers that have no entry in the map; removing the URL takes
                // this file out of that locker's set.
                if (_cloudStorageCleaner.LockersWithoutContent.TryGetValue(file.LockerId, out var dehydratedLockerWithoutContent))
                {
                    dehydratedLockerWithoutContent.Remove(file.Url);
                }

                return new ReconcilerHandlerResult()
                {
                    OperationRequests = []
                };
            }
            
            _logger.LogWarning(
                "File `{Path}` with id `{NodeId}` in locker `{LockerId}` with CS url `{Url}` is being repaired",
                _pathHashConverter.GetHashedPath(path), Node?.Id, Node?.LockerId, file.Url);

            // The in-sync state is cleared before the upload is requested, so the placeholder
            // stays marked out of sync until that upload runs.
            _cloudFilterApi.SetInSyncState(path, false);
            reconciliationState.WithoutContentSetForReupload++;
            if (_cloudStorageCleaner.LockersWithoutContent.TryGetValue(file.LockerId, out var lockerWithoutContent))
            {
                lockerWithoutContent.Remove(file.Url);
            }

            return new ReconcilerHandlerResult()
            {
                OperationRequests = [new FileOperationRequest(FileOperation.UploadFile, path)]
            };
        }
        /*
         * Changing file's ModTime locally, causes conflict. Even if you mark it as synced. Checked on Windows 10 only.
         * Changing the ModTime remotely, doesn't cause conflict, doesn't do anything.
         * We had some users with synq conflicts, so this is a bit of hack fix. Since we now know, that changing files
         * ModTime, shouldn't make any difference and copies are fine.
         * A file, that is both locally changed and with a new ModTime (dropbox sync with Locker changes an utime),
         * is handled by Unity's ConflictHandler.
         */
        if (isDehydrated)
        {
            // ModTime is stored in Unix seconds and is converted here to the file-time form that
            // LastWriteTime uses.
            var modTime = file.ModTime.FromUnixTimeSecondsToFileTime();

            // Writes the node's identity, size and modification time into the placeholder while
            // keeping the rest of the current basic info. No upload is requested, so a local
            // change that only touched the modification time is not sent anywhere.
            _cloudFilterApi.UpdatePlaceholder(
                path,
                new PlaceholderUpdateData<FileIdentity>()
                {
                    FileIdentity = new FileIdentity()
                    {
                        Id = file.Id,
                        LockerId = file.LockerId,
                        ModTime = file.ModTime
                    },
                    FileMetadata = new CfFsMetadata()
                    {
                        FileSize = file.Size,
                        FileInfo = FileBasicInfo.Current with
                        {
                            LastWriteTime = modTime
                        }
                    },
                    UpdateFlags = CfUpdateFlags.AlwaysFullUpdate
                }); 

            return new ReconcilerHandlerResult()
            {
                OperationRequests = []
            };            
        }

        // Hashing reads the whole file, and it is only reached for hydrated files that still exist
        // in cloud storage.
        var hashedFile = await _fileOperationWrapper.GetHashAsync(path);
        
        // The && short-circuits, so cloud storage is queried only when the local hash matches the
        // node's checksum. The comparison ignores case. For example, a matching hash whose cloud
        // lookup throws evaluates to false and leads to an upload.
        var shouldUpdatePlaceholderAndRedownload = hashedFile.ToFileTreeChecksum().Equals(fileChecksum, StringComparison.OrdinalIgnoreCase) &&
                                                   await DoesCloudStorageContentExist(file);
        if (shouldUpdatePlaceholderAndRedownload)
        {
            var modTime = file.ModTime.FromUnixTimeSecondsToFileTime();

            _cloudFilterApi.UpdatePlaceholder(
                path,
                new PlaceholderUpdateData<FileIdentity>()
                {
                    FileIdentity = new FileIdentity()
                    {
                        Id = file.Id,
                        LockerId = file.LockerId,
                        ModTime = file.ModTime
                    },
                    FileMetadata = new CfFsMetadata()
                    {
                        FileSize = file.Size,
                        FileInfo = FileBasicInfo.Current with
                        {
                            LastWriteTime = modTime
                        }
                    },
                    UpdateFlags = CfUpdateFlags.AlwaysFullUpdate
                });

            return new ReconcilerHandlerResult()
            {
                OperationRequests = []
            };
        }

        // Reached when the local content differs from the node's checksum or the cloud copy could
        // not be fetched.
        return new ReconcilerHandlerResult()
        {
            OperationRequests = [new FileOperationRequest(FileOperation.UploadFile, path)]
        };
    }

    /// <summary>
    /// ToArrayAsync forces the lazy async enumeration to run, so lookup errors surface inside this
    /// try. Any exception is treated as missing content.
    /// </summary>
    private async Task<bool> DoesCloudStorageContentExist(FileTreeFile node)
    {
        try
        {
            await _cloudStorageService.GetObjects(new[] {node.Url}).ToArrayAsync();
            return true;
        }
        catch (Exception)
        {
            _logger.LogWarning("Content for `{Url}` not found, reuploading", node.Url);
            return false;
        }
    }
}
