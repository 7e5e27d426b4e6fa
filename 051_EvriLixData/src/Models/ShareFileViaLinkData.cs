using System;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// A link that shares one file: its address, the security code the receiver enters, when it
    /// expires, and the temporary user the link stands for.
    /// </summary>
    public class ShareFileViaLinkData
    {
        public string Url { get; set; }
        public string SecurityCode { get; set; }
        public DateTime ExpiresOn { get; set; }
        public Guid TemporaryUserId { get; set; }
    }
}
