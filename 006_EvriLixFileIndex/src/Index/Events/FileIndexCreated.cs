/*
 * Mediator notification that carries only the mount path of the index it reports on.
 */
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.FileIndex.Index.Events
{
    public class FileIndexCreated : MediatorNotification
    {
        public string MountPath { get; }

        public FileIndexCreated(string mountPath)
        {
            MountPath = mountPath;
        }
    }
}
