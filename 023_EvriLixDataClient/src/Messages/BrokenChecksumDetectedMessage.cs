/*
 * Message carrying a single settable locker id as a Guid.
 */
namespace EvriLix.Data.Client.Messages
{
    using System;

    public class BrokenChecksumDetectedMessage
    {
        public Guid LockerId { get; set; }
    }
}
