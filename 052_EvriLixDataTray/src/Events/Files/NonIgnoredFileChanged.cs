using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Files
{
    /// <summary>
    /// A file or folder that the sync does not ignore was changed in a mounted locker.
    /// </summary>
    public class NonIgnoredFileChanged : MediatorNotification
    {
        public NonIgnoredFileChanged(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
