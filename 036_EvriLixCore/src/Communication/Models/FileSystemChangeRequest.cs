namespace EvriLix.Core.Communication.Models
{
    using EvriLix.Data.Enums;

    /// <summary>
    /// One file system change as the tray sends it to the user app; OldFullPath is set only for
    /// renames and moves.
    /// </summary>
    public class FileSystemChangeRequest
    {
        public FileSystemChangeType ChangeType { get; set; }

        public string FullPath { get; set; }

        public string OldFullPath { get; set; }
    }
}
