/*
 * Lists the files of a mounted locker from the unlocked bridge and maps each bridge entry to a
 * RalveRiaFileInfo, optionally adding Base64 thumbnail icons. Both public methods lead into one
 * private method that checks the bridge and the mount, fetches the local file list on a
 * thread-pool thread, and returns a sync-style failure result on error. On success each entry is
 * converted. When icons are wanted, the ids of downloaded files go out in one bulk thumbnail
 * request, and the returned icons are written into the matching file objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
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
using Bridge = ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Handlers {
    internal class LockerContentsHandler : ILockerContentsHandler {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly ILockerMountInfoService _lockerMountInfoService;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public LockerContentsHandler(INLCoreInitializer ralveRiaInitializer, ILockerMountInfoService lockerMountInfoService,
            INLCoreErrorHelper ralveRiaErrorHelper, IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter) {
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _ralveRiaInitializer = ralveRiaInitializer;
            _lockerMountInfoService = lockerMountInfoService;
        }
        
        public Task<RalveRiaCloudContentsResult> GetLockerContent(Locker locker) {
            return GetLockerContent(locker, true);
        }

        public Task<RalveRiaCloudContentsResult> GetLockerContentWithoutIcons(Locker locker) {
            return GetLockerContent(locker, false);
        }
        
        /// <summary>
        /// Shared path for both public methods; fetchIcons alone decides whether the thumbnail
        /// request runs. Throws when the bridge is not unlocked or the locker is not mounted.
        /// </summary>
        private async Task<RalveRiaCloudContentsResult> GetLockerContent(Locker locker, bool fetchIcons) {
            if (_ralveRiaInitializer.UnlockedInstance == null) {
                throw new RalveRiaNotInitializedException();
            }

            if (!_lockerMountInfoService.IsMounted(locker.Path, out var container)) {
                throw new RalveRiaOperationException(
                    "Unable to get locker content as it is not mounted.");
            }

            _logger.Debug($"[ralveria] Retrieving locker's contents for locker `{locker.LockerId}`.");

            var contents = await Task.Run(() => _ralveRiaInitializer.UnlockedInstance.ListLocalFiles(container.DecryptedPath, int.MaxValue, true));
            // Errors here are detected with IsErrorState rather than a null check. They are turned
            // into a failed contents result named after the locker's unextended path instead of
            // being thrown.
            if (contents.Error.IsErrorState()) {
                _logger.Warning($"RalveRia error while getting locker contents, error code: {contents.Error.Code}, message: {contents.Error.Message}");
                _ralveRiaErrorReporter.ReportError(contents.Error, nameof(GetLockerContent));
                return new RalveRiaCloudContentsResult(_ralveRiaErrorHelper.ConvertToRalveRiaSyncResult(contents.Error, LockerContainerPath.GetUnextendedName(locker.Path)));
            }

            return await ProcessLockerContentList(container, contents, fetchIcons);
        }
        
        /// <summary>
        /// Each bridge entry becomes one RalveRiaFileInfo in the same order; the thumbnail step
        /// changes those objects in place before they are copied into the result's Files array.
        /// </summary>
        private async Task<RalveRiaCloudContentsResult> ProcessLockerContentList(ILockerContainer container, Bridge.LockerFileInfoList lockerContents, bool fetchIcons) {
            var contentsList = lockerContents.Files
                .SelectToArray(ConvertMetadataNodeInfoToCloudFile);
            
            if (fetchIcons) {
                await ProcessFileThumbnails(container.DecryptedPath, contentsList);
            }

            return new RalveRiaCloudContentsResult {
                Files = contentsList.ToArray()
            };
        }

        private async Task ProcessFileThumbnails(string mountedPath, RalveRiaFileInfo[] contentsList) {
            // Only downloaded files with a non-empty Id are asked for thumbnails, so offloaded
            // files and entries without a cloud id never get an icon.
            var fileList = contentsList
                .Where(f => !f.Id.IsEmpty() && f.FileStatus == FileStatus.Downloaded)
                .Select(f => f.Id.ToString())
                .ToArray();
            
            var iconBase64Dict = await GetFileThumbnailBulkBase64Data(mountedPath, fileList);

            // Icons are matched back by the Id string, the same form used as the request key; a
            // downloaded file that is absent from the dictionary keeps its IconBase64 unchanged.
            foreach (var item in contentsList) {
                if (item.FileStatus != FileStatus.Downloaded) continue;
                
                if (iconBase64Dict.TryGetValue(item.Id.ToString(), out var iconData)) {
                    item.IconBase64 = iconData;
                }
            }
        }

        /// <summary>
        /// Returns a map from cloud id to Base64 icon. An empty id list or a bridge error yields an
        /// empty map, so a thumbnail failure never fails the listing.
        /// </summary>
        private async Task<Dictionary<string,string>> GetFileThumbnailBulkBase64Data(string mountedPath, string[] cloudIds) {
            var idList = new List<string>(cloudIds);
            var results = new Dictionary<string, string> ();

            if(cloudIds.Length == 0) {
                // No `Cloud id`s in array, we have nothing to fetch
                return results;
            }
             
            var output = await Task.Run(() => _ralveRiaInitializer.UnlockedInstance.GetThumbnails(idList, mountedPath));

            // An error object with code 0 counts as success here. Failures are reported but not
            // written to the logger.
            if(output.Error != null && output.Error.Code != 0) {
                _ralveRiaErrorReporter.ReportError(output.Error, nameof(GetFileThumbnailBulkBase64Data));
                return results;
            }

           foreach(var info in output.Thumbnails) {
               // Entries with no icon bytes are left out of the map. Dictionary.Add throws if the
               // bridge returns the same Id twice.
               if (info.Icon == null || info.Icon.Length == 0) continue;
               
               results.Add(info.Id, BytesToBase64(info.Icon));
           }
            
            return results;
        }

        /// <summary>
        /// Maps one bridge entry. The long-path prefix is stripped from the path, and an entry with
        /// no MelranexId gets Guid.Empty, which later keeps it out of the thumbnail request.
        /// Guid.Parse throws if NodeId is not a valid GUID.
        /// </summary>
        private RalveRiaFileInfo ConvertMetadataNodeInfoToCloudFile(Bridge.LockerFileInfo fileInfo) {
            var path = SystemBase.IO.RemoveLongPathPrefix(fileInfo.Path);
            // Example: a hidden, offloaded entry ends up with SyncStatus Inactive and FileStatus
            // Unknown; a visible, offloaded one gets UpToDate and Missing.
            var syncStatus = fileInfo.Hidden ? SyncStatus.Inactive : SyncStatus.UpToDate;
            
            var cloudFile = new RalveRiaFileInfo {
                Id = fileInfo.MelranexId != null ? Guid.Parse(fileInfo.MelranexId.NodeId) : Guid.Empty,
                Path = path,
                ModificationTime = fileInfo.ModTime,
                Size = fileInfo.Size,
                FileStatus = GetFileStatus(fileInfo),
                SyncStatus = syncStatus,
                Type = CloudItemTypeHelper.GetItemType(fileInfo.Type),
            };
            
            // Copies the bridge entry's error details onto the file object through the error
            // helper.
            _ralveRiaErrorHelper.FillOutErrorInfo(cloudFile, fileInfo.Error);
            return cloudFile;
        }

        /// <summary>
        /// A file that is not offloaded maps to Downloaded. Otherwise a hidden file is Unknown and a
        /// visible one is Missing.
        /// </summary>
        private FileStatus GetFileStatus(Bridge.LockerFileInfo fileInfo) {
            if (!fileInfo.Offloaded) {
                return FileStatus.Downloaded;
            }

            return fileInfo.Hidden ? FileStatus.Unknown : FileStatus.Missing;
        }
        
       /// <summary>
       /// Standard Base64 encoding; for example, bytes 1, 2, 3 become "AQID".
       /// </summary>
       private static string BytesToBase64(byte[] bytes) {
            return System.Convert.ToBase64String(bytes);    
       }
    }
}
