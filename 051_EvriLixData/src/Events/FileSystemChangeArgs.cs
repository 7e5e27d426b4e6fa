/*
 * Describes one file-system change: its kind, the full path, and the previous path for changes
 * that have one.
 */
using EvriLix.Data.Enums;

namespace EvriLix.Data.Events
{
    public class FileSystemChangeArgs
    {
        public FileSystemChangeType ChangeType { get; set; }
        public string FullPath { get; set; }
        public string OldFullPath { get; set; }

        /// <summary>
        /// oldFullPath defaults to null, so callers pass it only where a prior path exists.
        /// </summary>
        public FileSystemChangeArgs(FileSystemChangeType changeType, string fullPath, string oldFullPath = null)
        {
            ChangeType = changeType;
            FullPath = fullPath;
            OldFullPath = oldFullPath;
        }
    }
}
