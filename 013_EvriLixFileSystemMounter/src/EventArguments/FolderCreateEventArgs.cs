/*
 * Event data for FolderCreate; FileName holds the full path of the newly created directory.
 */
using System;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FolderCreateEventArgs : EventArgs
    {
        public string FileName { get; }

        public FolderCreateEventArgs(string fileName)
        {
            FileName = fileName;
        }
    }
}
