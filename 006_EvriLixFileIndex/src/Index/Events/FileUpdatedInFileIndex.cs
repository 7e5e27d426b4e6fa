/*
 * Mediator notification that pairs a mount path with an IndexFile; FileUpdatedInFileIndexHandler
 * handles it by refreshing that file's metadata.
 */
using EvriLix.Data.FileIndex;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.FileIndex.Index.Events
{
    public class FileUpdatedInFileIndex : MediatorNotification
    {
        public string MountPath { get; }
        public IndexFile File { get; }

        public FileUpdatedInFileIndex(string mountPath, IndexFile file)
        {
            MountPath = mountPath;
            File = file;
        }
    }
}
