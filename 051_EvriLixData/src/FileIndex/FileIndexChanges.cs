/*
 * Locker file changes tagged with the mount path they belong to.
 */
using EvriLix.Data.Extensions;

namespace EvriLix.Data.FileIndex
{
    public class FileIndexChanges : LockerFileChanges
    {
        public string MountPath { get; set; }

        public FileIndexChanges() : base()
        {
        }

        /// <summary>
        /// Copies the three array references from fileChanges, not their contents, so both objects
        /// share the same arrays. A null fileChanges throws.
        /// </summary>
        public FileIndexChanges(string mountPath, LockerFileChanges fileChanges)
        {
            MountPath = mountPath;
            AddedFiles = fileChanges.AddedFiles;
            UpdatedFiles = fileChanges.UpdatedFiles;
            RemovedFiles = fileChanges.RemovedFiles;
        }
    }
}
