/*
 * Declares a thumbnail retrieval service whose results come back through a registered callback.
 * Each request names the parent locker and the mount path, and the request queue can be paused,
 * stopped, restarted or cleared.
 */
using System;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract.Internal
{
    public interface IFileThumbnailRetrievalService
    {
        void RegisterCallback(IFileThumbnailRetrievalServiceCallback callback);
        void RetrieveThumbnails(Guid parentLockerId, string lockerMountPath, IndexFile[] files);
        void RetrieveThumbnails(Guid parentLockerId, string lockerMountPath, RalveRiaFileInfo[] files);
        void RetrieveThumbnail(Guid parentLockerId, string lockerMountPath, string relativeFilePath);
        void Pause();
        void Stop();
        void Restart();
        void ClearQueue();
    }
}
