/*
 * Message naming one locker whose download has ended, with a success flag; LockerMigrationManager
 * publishes it on the UI thread.
 */
using System;

namespace EvriLix.MigrationUI.Messages
{
    public class SingleLockerDownloadFinishedMessage
    {
        public SingleLockerDownloadFinishedMessage(Guid lockerId, bool success)
        {
            this.LockerId = lockerId;
            this.Success = success;
        }

        public bool Success { get; set; }

        public Guid LockerId { get; set; }
    }
}
