using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Files
{
    /// <summary>
    /// A file or folder that the sync does not ignore was renamed in a mounted locker.
    /// </summary>
    public class NonIgnoredFileRenamed : MediatorNotification
    {
        public NonIgnoredFileRenamed(string fromPath, string toPath)
        {
            FromPath = fromPath;
            ToPath = toPath;
        }

        public string FromPath { get; }

        public string ToPath { get; }
    }
}
