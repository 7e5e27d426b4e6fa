/*
 * Event data for FileMove: both paths are full, built by joining the mount point with the old name
 * and with the new name.
 */
using System;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FileMoveEventArgs : EventArgs
    {
        public string SourceName { get; }
        public string DestinationName { get; }

        public FileMoveEventArgs(string sourceName, string destinationName)
        {
            SourceName = sourceName;
            DestinationName = destinationName;
        }
    }
}
