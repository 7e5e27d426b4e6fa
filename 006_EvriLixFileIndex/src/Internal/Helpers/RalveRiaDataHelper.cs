/*
 * Turns cloud-side descriptions, both file infos and trash bin metadata nodes, into the local
 * IndexFile and LockerCacheItem shapes. It also rebases cloud paths to be relative to a root.
 * Fields are copied one to one, and the cloud item type is mapped through AsIndexItemType. Only
 * the Details text of an error is kept. Trash bin items use their deletion date as the
 * modification date and carry their parent locker id and name instead of a status from the cloud.
 */
using System;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileIndex.Models;
using static EvriLix.SystemBase.IO;

namespace EvriLix.FileIndex.Internal.Helpers
{
    internal static class RalveRiaDataHelper
    {
        public static IndexFile ConvertRalveRiaFileInfoToIndexFile(RalveRiaFileInfo fileInfo)
        {
            // The null-conditional leaves SyncError null when the cloud reports no error.
            var indexFile = new IndexFile
            {
                CloudId = fileInfo.Id,
                DateModified = fileInfo.ModificationTime,
                ItemType = AsIndexItemType(fileInfo.Type),
                SizeInBytes = fileInfo.Size,
                RelativePath = fileInfo.Path,
                Status = fileInfo.FileStatus,
                SyncError = fileInfo.Error?.Details
            };

            // With no icon text, Icon stays unset. Malformed base64 makes Convert.FromBase64String
            // throw a FormatException, and this method does not catch it.
            if (!string.IsNullOrEmpty(fileInfo.IconBase64))
            {
                indexFile.Icon = Convert.FromBase64String(fileInfo.IconBase64);
            }

            return indexFile;
        }

        /// <summary>
        /// Same field mapping as the IndexFile conversion above, written as an extension method and
        /// producing a cache item instead.
        /// </summary>
        public static LockerCacheItem ConvertRalveRiaFileInfoToCacheItem(this RalveRiaFileInfo fileInfo)
        {
            var cacheItem = new LockerCacheItem
            {
                Type = AsIndexItemType(fileInfo.Type),
                CloudId = fileInfo.Id,
                ModifiedDate = fileInfo.ModificationTime,
                SizeInBytes = fileInfo.Size,
                RelativePath = fileInfo.Path,
                Status = fileInfo.FileStatus,
                SyncError = fileInfo.Error?.Details
            };

            if (!string.IsNullOrEmpty(fileInfo.IconBase64))
            {
                cacheItem.Icon = Convert.FromBase64String(fileInfo.IconBase64);
            }

            return cacheItem;
        }

        public static LockerCacheItem ConvertRalveRiaTrashBinItemToCacheItem(this RalveRiaTreeMetadataNodeInfo fileInfo)
        {
            // Trash bin cache items always get FileStatus.Unknown, because the metadata node
            // carries no file status.
            var cacheItem = new LockerCacheItem
            {
                Type = AsIndexItemType(fileInfo.ItemType),
                CloudId = fileInfo.Id,
                ModifiedDate = fileInfo.DeletionDate,
                SizeInBytes = fileInfo.Size,
                RelativePath = fileInfo.Path,
                ParentLockerId = fileInfo.ParentLockerId,
                ParentLockerName = fileInfo.ParentLockerName,
                Status = FileStatus.Unknown
            };

            return cacheItem;
        }

        public static IndexFile ConvertRalveRiaTrashBinItemToIndexFile(RalveRiaTreeMetadataNodeInfo fileInfo)
        {
            // Unlike the cache item conversion, Status is not set here and keeps the IndexFile
            // default; no icon or sync error is copied.
            var indexFile = new IndexFile
            {
                CloudId = fileInfo.Id,
                DateModified = fileInfo.DeletionDate,
                ItemType = AsIndexItemType(fileInfo.ItemType),
                SizeInBytes = fileInfo.Size,
                RelativePath = fileInfo.Path,
                ParentLockerId = fileInfo.ParentLockerId,
                ParentLockerName = fileInfo.ParentLockerName,
            };

            return indexFile;
        }

        public static IndexItemType AsIndexItemType(this CloudItemType cloudItemType)
        {
            // Only File and Folder are mapped; any other value throws ArgumentOutOfRangeException,
            // which aborts the whole conversion.
            switch (cloudItemType)
            {
                case CloudItemType.File: return IndexItemType.File;
                case CloudItemType.Folder: return IndexItemType.Folder;
                default: throw new ArgumentOutOfRangeException(nameof(cloudItemType), cloudItemType, null);
            }
        }

        public static RalveRiaFileInfo[] FixRalveRiaFilePaths(this RalveRiaFileInfo[] ralveRiaFiles, string rootPath)
        {
            // Each element goes through FixRalveRiaFilePath, so null entries stay null and the
            // result has the same length as the input.
            return ralveRiaFiles.SelectToArray(f => FixRalveRiaFilePath(f, rootPath));
        }

        public static RalveRiaFileInfo FixRalveRiaFilePath(RalveRiaFileInfo ralveRiaFile, string rootPath)
        {
            if (ralveRiaFile is null)
            {
                return null;
            }

            // A new object is built rather than changing the input, so the caller's instance keeps
            // its original path; only Path is rewritten.
            var newFileInfo = new RalveRiaFileInfo
            {
                Path = GetRelativePath(rootPath, ralveRiaFile.Path),
                Id = ralveRiaFile.Id,
                Type = ralveRiaFile.Type,
                Direction = ralveRiaFile.Direction,
                IconBase64 = ralveRiaFile.IconBase64,
                Size = ralveRiaFile.Size,
                ModificationTime = ralveRiaFile.ModificationTime,
                FileStatus = ralveRiaFile.FileStatus,
                SyncStatus = ralveRiaFile.SyncStatus,
                Error = CloneRalveRiaError(ralveRiaFile.Error),
            };

            return newFileInfo;
        }

        /// <summary>
        /// Copies the three error fields into a new instance, so the rebased file info does not
        /// share its error object with the original.
        /// </summary>
        private static RalveRiaError CloneRalveRiaError(RalveRiaError ralveRiaError)
        {
            if (ralveRiaError is null)
            {
                return null;
            }

            var cloneRalveRiaError = new RalveRiaError
            {
                Category = ralveRiaError.Category,
                Code = ralveRiaError.Code,
                Details = ralveRiaError.Details
            };

            return cloneRalveRiaError;
        }
    }
}
