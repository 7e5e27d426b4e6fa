/*
 * Message naming one locker whose migration ended, published after its removal from the set.
 */
using System;

namespace EvriLix.MigrationUI.Messages
{
    public class SingleLockerMigrationFinishedMessage
    {
        public SingleLockerMigrationFinishedMessage(Guid lockerId)
        {
            this.LockerId = lockerId;
        }
        public Guid LockerId { get; set; }
    }
}
