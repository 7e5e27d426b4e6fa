/*
 * Event data for FileCreate: the full path of a file newly created through the mount.
 */
using System;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FileCreateEventArgs : EventArgs
    {
        public string FileName { get; }

        public FileCreateEventArgs(string fileName)
        {
            FileName = fileName;
        }
    }
}
