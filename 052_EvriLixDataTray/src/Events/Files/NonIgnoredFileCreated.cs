using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Files
{
    /// <summary>
    /// A file or folder that the sync does not ignore was created in a mounted locker.
    /// </summary>
    public class NonIgnoredFileCreated : MediatorNotification
    {
        public NonIgnoredFileCreated(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
