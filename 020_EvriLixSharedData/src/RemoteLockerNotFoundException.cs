/*
 * Exception whose message names the locker ID that was not found remotely.
 */
using System;

namespace EvriLix.Shared.Data;

public class RemoteLockerNotFoundException : Exception
{
    public RemoteLockerNotFoundException(Guid lockerId)
        : base($"The locker '{lockerId}' was not found on the remote.")
    {
    }
}
