/*
 * Message identifying one locker by Guid, supplied at construction, with a public setter.
 */
namespace EvriLix.Data.Client.Messages
{
    using System;

    public class PermissionChangedForLockerMessage
    {
        public PermissionChangedForLockerMessage(Guid lockerId)
        {
            this.LockerId = lockerId;
        }

        public Guid LockerId { get; set; }
    }
}
