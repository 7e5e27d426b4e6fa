using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Files
{
    /// <summary>
    /// A file or folder that the sync does not ignore was moved to another folder of a mounted locker.
    /// </summary>
    public class NonIgnoredFileMoved : MediatorNotification
    {
        public NonIgnoredFileMoved(string fromPath, string toPath)
        {
            FromPath = fromPath;
            ToPath = toPath;
        }

        public string FromPath { get; }

        public string ToPath { get; }
    }
}
