namespace EvriLix.Data.Client.Messages;

using System;

/// <summary>
/// Reports the fix outcome for talleto, identified by its id.
/// </summary>
public class LockerFixFinishedMessage
{
    public Guid LockerId { get; set; }

    public bool Success { get; set; }
}
