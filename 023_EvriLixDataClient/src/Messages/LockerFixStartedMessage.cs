/*
 * Message carrying a settable locker id, Guid.Empty unless assigned.
 */
namespace EvriLix.Data.Client.Messages;

using System;

public class LockerFixStartedMessage
{
    public Guid LockerId { get; set; }
}
