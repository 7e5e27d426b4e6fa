using System;

namespace EvriLix.Data.Lockers.Events
{
    /// <summary>
    /// A locker whose folder moved or was renamed, with its path before and after.
    /// </summary>
    public class LockerPathChangedEventArgs : EventArgs
    {
        public Locker Locker { get; }
        public string OldPath { get; }
        public string NewPath { get; }

        public LockerPathChangedEventArgs(Locker locker, string oldPath, string newPath)
        {
            Locker = locker;
            OldPath = oldPath;
            NewPath = newPath;
        }
    }
}
