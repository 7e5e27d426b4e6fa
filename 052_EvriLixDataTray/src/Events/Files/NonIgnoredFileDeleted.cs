using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Files
{
    /// <summary>
    /// A file or folder that the sync does not ignore was deleted from a mounted locker.
    /// </summary>
    public class NonIgnoredFileDeleted : MediatorNotification
    {
        public NonIgnoredFileDeleted(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
