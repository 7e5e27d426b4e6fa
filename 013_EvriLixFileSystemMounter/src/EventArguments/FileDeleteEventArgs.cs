/*
 * Event data for FileDelete: the full path passed to a delete call on the mount.
 */
using System;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FileDeleteEventArgs : EventArgs
    {
        public string FileName { get; }

        public FileDeleteEventArgs(string fileName)
        {
            FileName = fileName;
        }
    }
}
