using System;
using System.Collections.Generic;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Events
{
    /// <summary>
    /// How many changes of each type a file system watcher saw since it last reported.
    /// </summary>
    public class WatcherEventArgs : EventArgs
    {
        public Dictionary<FileSystemChangeType, ulong> WatcherEventCounts { get; }

        public WatcherEventArgs(Dictionary<FileSystemChangeType, ulong> watcherEventCounts)
        {
            WatcherEventCounts = watcherEventCounts;
        }
    }
}
