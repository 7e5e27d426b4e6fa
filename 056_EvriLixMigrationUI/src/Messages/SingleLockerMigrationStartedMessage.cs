/*
 * Message naming one locker whose migration has begun, published by LockerMigrationManager.
 */
using System;

namespace EvriLix.MigrationUI.Messages
{
    public class SingleLockerMigrationStartedMessage
    {
        public SingleLockerMigrationStartedMessage(Guid lockerId)
        {
            this.LockerId = lockerId;
        }
        public Guid LockerId { get; set; }
    }
}
