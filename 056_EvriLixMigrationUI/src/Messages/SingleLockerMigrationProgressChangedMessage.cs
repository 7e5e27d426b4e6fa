/*
 * Message pairing a locker id with that locker's migration progress value.
 */
using System;

namespace EvriLix.MigrationUI.Messages
{
    public class SingleLockerMigrationProgressChangedMessage
    {
        public Guid LockerId { get; set; }
        public double Progress { get; set; }
    }
}
