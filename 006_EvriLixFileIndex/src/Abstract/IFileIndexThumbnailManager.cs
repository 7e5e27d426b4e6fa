/*
 * Declares how thumbnails are requested for locker files: an index manager is registered per
 * locker ID, then thumbnails are requested for index entries, cloud file infos or one path.
 */
using System;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract
{
    public interface IFileIndexThumbnailManager
    {
        void RegisterLockerIndexManager(Guid lockerId, ILockerIndexManager lockerIndexManager);
        void RetrieveThumbnails(Guid parentLockerId, string lockerMountPath, IndexFile[] files);
        void RetrieveThumbnails(Guid parentLockerId, string lockerMountPath, RalveRiaFileInfo[] files);
        void RetrieveThumbnail(Guid parentLockerId, string lockerMountPath, string relativeFilePath);
    }
}
