using System;
using MediatR;

namespace EvriLix.Data.Tray.Events.LockersShare
{
    /// <summary>
    /// The user was given access to a locker: the share handlers download and announce it.
    /// </summary>
    public class LockerAccessGranted : IRequest
    {
        public LockerAccessGranted(Guid lockerId)
        {
            LockerId = lockerId;
        }

        public Guid LockerId { get; }
    }
}
