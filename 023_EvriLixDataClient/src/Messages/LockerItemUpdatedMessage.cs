/*
 * Message naming one locker by Guid, given to the constructor but settable later.
 */
namespace EvriLix.Data.Client.Messages
{
    using System;

    public class LockerItemUpdatedMessage
    {
        public Guid LockerId { get; set; }

        public LockerItemUpdatedMessage(Guid lockerId)
        {
            this.LockerId = lockerId;
        }
    }
}
