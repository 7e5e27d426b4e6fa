/*
 * Message with one settable Guid locker id, empty by default.
 */
namespace EvriLix.Data.Client.Messages;

using System;

public class LockerSyncChangeStartedMessage
{
    public Guid LockerId { get; set; }
}
