/*
 * Event data for FileChange, carrying a single read-only file name.
 */
using System;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FileChangeEventArgs : EventArgs
    {
        public string FileName { get; }

        public FileChangeEventArgs(string fileName)
        {
            FileName = fileName;
        }
    }
}
