using System;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// A link that shares a locker: its address, the security code's bytes, when it expires, and
    /// the temporary user the link stands for.
    /// </summary>
    public class ShareLockerViaLinkData
    {
        public string Url { get; set; }
        public byte[] SecurityCodeBytes { get; set; }
        public DateTime ExpiresOn { get; set; }
        public Guid TemporaryUserId { get; set; }
    }
}
