/*
 * Message naming one locker whose download has begun, published by LockerMigrationManager.
 */
using System;

namespace EvriLix.MigrationUI.Messages
{
    public class SingleLockerDownloadStartedMessage
    {
        public SingleLockerDownloadStartedMessage(Guid lockerId)
        {
            this.LockerId = lockerId;
        }

        public Guid LockerId { get; set; }
    }
}
