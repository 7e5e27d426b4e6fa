using System;

namespace EvriLix.Data.Config
{
    /// <summary>
    /// A locker's share to one receiver: the share's mapping id and the receiver's key chain.
    /// </summary>
    public class ShareInfo
    {
        public Guid MappingId { get; set; }
        public Guid ReceiverKeychainGUID { get; set; }
    }
}
