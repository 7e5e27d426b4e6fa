/*
 * Holds what PostCreateFile learned about one open file handle so that later callbacks can use it:
 * the relative name, the mount point used by PreUnmounted, the decoded flags and disposition, and
 * a WrittenTo flag.
 */
using System.Collections.Generic;

namespace EvriLix.FileSystem.Mounter.Arbiter
{
    internal class FileOperationData
    {
        public string FileName { get; }

        public string MountPoint { get; }

        public IList<WinNtFileAccess> DesiredAccess { get; }

        public IList<WinNtShareMode> ShareFlags { get; }

        public WinNtCreateDisposition CreateDisposition { get; }

        /// <summary>
        /// Starts false; PreWriteFile sets it, and PreCloseFile raises FileClose only when it is
        /// true.
        /// </summary>
        public bool WrittenTo { get; set; }

        public FileOperationData(string fileName, string mountPoint, IList<WinNtFileAccess> desiredAccess, IList<WinNtShareMode> shareFlags, WinNtCreateDisposition createDisposition)
        {
            FileName = fileName;
            MountPoint = mountPoint;
            DesiredAccess = desiredAccess;
            ShareFlags = shareFlags;
            CreateDisposition = createDisposition;
            WrittenTo = false;
        }
    }
}
