/*
 * Notification that FileMetadataRefresher publishes after a metadata refresh batch finishes for
 * the given mount path.
 */
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.FileIndex.Metadata.Events
{
    public class FileIndexMetadataRefreshed : MediatorNotification
    {
        public string MountPath { get; }

        public FileIndexMetadataRefreshed(string mountPath)
        {
            MountPath = mountPath;
        }
    }
}
